/*
 * Sends an array of keys to the DownSSk endpoint through NetApiCaller and returns the resulting
 * DownloadEntity to the caller unchanged.
 */
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Net.Api
{
    class DownSskApi
    {
        public static DownloadEntity<SskDownloadEntity[]> Down(string[] skey)
        {
            return NetApiCaller.TransferData<string[], SskDownloadEntity[]>(
                ApiNameEnum.DownSSk,
                skey);
        }
    }
}
