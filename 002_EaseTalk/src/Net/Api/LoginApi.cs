/*
 * Logs in by sending the given authed nicks, the instance GUID and the set of main accounts that
 * Params reports as logging in for the first time. The request runs under a private lock, so
 * concurrent logins are serialized. The server's Data goes to the out parameter, and the call
 * state decides the return value.
 */
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Net.Api
{
    /// <summary>
    /// 登录
    /// </summary>
    class LoginApi
    {
        private static object _synobj = new object();
        /// <param name="goodnickset">(下载后服务器判断没有效期的)已认证淘宝昵称</param>
        internal static bool Login(List<string> goodnickset, out LoginDownloadEntity loginDownloadEntity)
        {
            lock (_synobj)
            {
                var downState = NetApiCaller.TransferData<LoginUploadEntity, LoginDownloadEntity>(
                    ApiNameEnum.Login,
                    CreateLoginUploadEntity(goodnickset));
                // The out value is taken from Data whether or not the call succeeded, so callers
                // should check the returned bool before using it.
                loginDownloadEntity = downState.Data;
                return downState.IsOk();
            }
        }

        private static LoginUploadEntity CreateLoginUploadEntity(List<string> goodnickSet)
        {
            // A null list is treated as empty, giving an upload with no NickDatas and an empty
            // FirstLoginMainNicks set.
            goodnickSet = goodnickSet ?? new List<string>();
            // 上传数据实体
            var nsd = goodnickSet.ConvertAll(n => new UploadNickInfo() { Nick = n }).ToArray();
            var retent = new LoginUploadEntity()
            {
                NickDatas = nsd,
                InstanceGuid = Params.InstanceGuid,
                FirstLoginMainNicks = FilterMainNickSet(goodnickSet)
            };
            return retent;
        }

        /// <summary>
        /// 找出为首次登录的主账户，<para>状态码为101(No Old SSkey)</para>
        /// </summary>
        private static HashSet<string> FilterMainNickSet(List<string> goodnickList)
        {
            // 子账户的话是 xx:yun 的格式。
            var nickset = TbNickHelper.GetMainAccounts(goodnickList);
            // 过滤掉非首次登录的主账户
            nickset.RemoveWhere(x => !Params.IsFirstLogin(x));
            // Only main accounts for which Params.IsFirstLogin is true remain; e.g. if a and b are
            // main accounts and only b is a first login, the result is {b}.
            return nickset;
        }




    }
}
