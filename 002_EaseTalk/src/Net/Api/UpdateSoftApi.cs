/*
 * Asks the UpdateSoft endpoint about updates. The upload carries the instance GUID, a fixed
 * version number and the nicks that QnHelper.Detected reports as authed in the UI. Fetch returns
 * the server's result as is.
 */
using ErenLib;
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System;
using System.Linq;

namespace EaseTalk.Net.Api
{
    /// <summary>
    /// uri api/UpdateSoft
    /// </summary>
    class UpdateSoftApi
    {
        /// <summary>
        /// 参数无bid，软件还没注册
        /// </summary>
        /// <returns></returns>
        public static DownloadEntity<UpdateDownloadEntity> Fetch()
        {
            return NetApiCaller.TransferData<UpdateUploadEntity, UpdateDownloadEntity>(
                ApiNameEnum.UpdateSoft,
                CreateUpdateUpEnt());
        }

        private static UpdateUploadEntity CreateUpdateUpEnt()
        {
            var detc = QnHelper.Detected;
            // 已认证昵称
            var oldGoodNickList = detc.GetUiAuthedTaobaoNick().ToList();
            // Each nick becomes an UploadNickInfo with only Nick set, the same shape the login
            // upload uses.
            var nsd = oldGoodNickList.ConvertAll(n => new UploadNickInfo() { Nick = n }).ToArray();
            // Version is a literal here, so the version sent to the server changes only when this
            // number is edited.
            var retEnt = new UpdateUploadEntity()
            {
                 InstanceGuid = Params.InstanceGuid,
                Version = 90503,
                NickDatas = nsd
            };
            return retEnt;
        }




    }
}
