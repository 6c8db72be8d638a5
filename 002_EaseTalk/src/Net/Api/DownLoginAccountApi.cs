/*
 * Sends an array of login accounts to the server under the LoginAccount API name and returns its
 * reply wrapped in a DownloadEntity: for each string key, an inner dictionary that maps strings to
 * DateTime values.
 */
using System;
using System.Collections.Generic;
using EaseTalk.Net.Core;
using System.Runtime.CompilerServices;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Net.Api
{
    class DownLoginAccountApi
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DownloadEntity<Dictionary<string, Dictionary<string, DateTime>>> GetLoginAccounts(string[] loginAccounts)
        {
            return NetApiCaller.TransferData<string[], Dictionary<string, Dictionary<string, DateTime>>>
                (ApiNameEnum.LoginAccount,
                loginAccounts,
                5000,
                1,
                true
                );
        }
    }
}
