/*
 * Download payload that lists, for each TbMainAccount, the accounts that have logged in with their
 * latest login time. Keying by account keeps one entry per account.
 */
using System;
using System.Collections.Generic;

namespace EaseTalkClientServerShare.Entity.Api.LoginAccount
{
    public class OccupyQuotaAccountDownloadEntity
    {
        public OccupyQuotaAccountDownloadNickInfo[] Infos;
    }

    public class OccupyQuotaAccountDownloadNickInfo
    {
        public string TbMainAccount;

        /// <summary>
        /// Key登陆账号
        /// Value最近登陆时间
        /// </summary>
        public Dictionary<string, DateTime> LoginedAccounts;
    }
}
