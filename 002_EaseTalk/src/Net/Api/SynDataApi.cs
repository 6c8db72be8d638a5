/*
 * Uploads a batch of sync entities to the SynData endpoint and hands back the server's download
 * list. A private lock lets only one sync run at a time.
 */
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EaseTalk.Net.Api
{
    /// <summary>
    /// 使用此类来同步
    /// </summary>
    class SynDataApi
    {
        //self lock
        private static object _synobj = new object();
        /// <summary>
        /// 将数据上传给服务器
        /// </summary>
        internal static bool Transfer(List<SynUploadEntity> ents, out List<SynDownloadEntity> downs)
        {
            // Holding the lock for the whole call means a second caller waits until the first
            // upload and its response are finished.
            lock (_synobj)
            {
                downs = null;
                var downstate = NetApiCaller.TransferData<List<SynUploadEntity>, 
                    List<SynDownloadEntity>>(
               ApiNameEnum.SynData,
               ents,
               120000);
                // downs is filled from Data even when the call failed, so the returned bool must
                // be checked first.
                downs = downstate.Data;
                return downstate.IsOk();
            }
        }
    }
}
