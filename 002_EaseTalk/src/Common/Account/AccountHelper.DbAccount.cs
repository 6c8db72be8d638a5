using System.Collections.Generic;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using ErenLib.Db.Sqlite;

namespace EaseTalk.Common.Account
{
    /// <summary>
    /// Database accounts of the sellers, and the string extensions that turn a seller or account
    /// into its related accounts.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>Accounts added by hand (tests, repairs) to those the local store holds.</summary>
        public static List<string> TestAddedDbAccount = new List<string>();

        /// <summary>Every account the local store holds records for, and the added ones.</summary>
        public static HashSet<string> GetAllDbAccount()
        {
            var set = DbHelper.GetAllDbAccount();
            set.UnionWith(TestAddedDbAccount);
            return set;
        }

        /// <summary>The public database account the seller's shop uses: another shop's when its
        /// data is shared, else null.</summary>
        public static string GetHeredPubDbAccount(string nick)
        {
            return PersistentParams.GetParam2Key<string>("AccountHelper.PubDbAccount", TbNickHelper.GetMainPart(nick), null);
        }

        public static void SetPubDbAccount(string nick, string pubDbAccount)
        {
            PersistentParams.TrySaveParam2Key("AccountHelper.PubDbAccount", TbNickHelper.GetMainPart(nick), pubDbAccount);
        }

        public static string ToPubDbAccountThatReferTo(this string nick)
        {
            return GetHeredPubDbAccount(nick) ?? TbNickHelper.ConvertNickToPubDbAccount(nick);
        }

        /// <summary>The Qianniu main account the account belongs to.</summary>
        public static string GetQn(this string account)
        {
            return TbNickHelper.GetMainPart(TbNickHelper.GetWwMainNickFromPubDbAccount(account));
        }

        /// <summary>The account's Fengniao (蜂鸟) account: its Qianniu main account followed by "#fb".</summary>
        public static string GetFbAccount(this string account)
        {
            return account.GetQn() + "#fb";
        }

        public static T Create<T>(this string account) where T : EaseTalkEntityBase
        {
            return EntityHelper.Create<T>(account);
        }
    }
}
