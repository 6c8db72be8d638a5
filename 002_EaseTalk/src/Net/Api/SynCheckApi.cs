/*
 * Sends a batch of sync-check upload entities under the SynCheck API name and hands back the
 * server's list of download entities, with a bool telling whether the reply was OK.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity.Syn;


namespace EaseTalk.Net.Api
{
    class SynCheckApi
    {
        static private object _synobj = new object();
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool Transfer(List<SynCheckUploadEntity> ents, out List<SynCheckDownloadEntity> downs)
        {
            // The static lock lets only one transfer run at a time across all callers.
            lock (_synobj)
            {
                downs = null;
                var ds = NetApiCaller.TransferData
                   <List<SynCheckUploadEntity>, List<SynCheckDownloadEntity>>
                       (
                       ApiNameEnum.SynCheck,
                       ents,
                       5000,
                       1,
                       true
                       );
                // downs takes Data whatever the outcome, so on failure it holds whatever Data the
                // failed reply carried.
                downs = ds.Data;
                if (ds.IsOk())
                {
                    return true;
                }
                return false;
            }
        }
    }
}
