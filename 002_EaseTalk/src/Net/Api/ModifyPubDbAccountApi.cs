/*
 * Sends a shared-account change to the server. Only when it succeeds does it apply the returned
 * sync data and record the account for each listed main nick. Otherwise it returns the error text.
 */
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;

namespace EaseTalk.Net.Api
{
    class ModifyPubDbAccountApi
    {
        public static string Transfer(ModifyPubDbAccountUploadEntity upent)
        {
            string err = null;
            var st = NetApiCaller.TransferData<ModifyPubDbAccountUploadEntity, ModifyPubDbAccountDownloadEntity>(ApiNameEnum.ModifyPubDbAccount, upent);

            // Both the call state and the server's own IsOk flag must hold; && means Data.IsOk is
            // read only after the call succeeded.
            if (st.IsOk() && st.Data.IsOk)
            {
                DbHelper.ProcSynJsons(st.Data.SynJsons);
                // The shops sent now use the shared account, as the server has them.
                foreach (var nick in upent.TbMainNicks ?? new string[0])
                {
                    AccountHelper.SetPubDbAccount(nick, upent.PubDbAccount);
                }
            }
            else
            {
                err = st.Error;
                // The fallback message means a failure never returns null or empty, so callers can
                // treat null as success.
                if (string.IsNullOrEmpty(err)) err = $"未知错误。";
            }

            return err;
        }
    }
}
