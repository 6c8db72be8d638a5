/*
 * Sends a ClientStartUploadEntity to the server through NetApiCaller under the ClientStart API
 * name and returns the wrapped timestamp reply unchanged. It always passes 5000, 1 and true; no
 * exception is caught here, so transport failures reach the caller.
 */
using System.Runtime.CompilerServices;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare;
using ErenLib;
using EaseTalkClientServerShare.Entity.Api;


namespace EaseTalk.Net.Api
{
    class ClientStartApi
    {
        /// <summary>
        /// 上传通讯加密密钥
        /// </summary>
        /// <param name="ent"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DownloadEntity<TimestampEntity> Report(ClientStartUploadEntity ent)
        {
            return NetApiCaller.TransferData<ClientStartUploadEntity, TimestampEntity>
                (ApiNameEnum.ClientStart,
                ent,
                5000,
                1,
                true);
        }
    }
}
