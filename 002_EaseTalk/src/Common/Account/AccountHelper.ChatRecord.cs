using EaseTalkClientServerShare;

namespace EaseTalk.Common.Account
{
    /// <summary>
    /// The two database accounts the chat-record searches look rules up in: the shop's public one
    /// and the seller's own (private) one.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>The public (shop) database account the seller's rules are kept under.</summary>
        public static string GetPublicDbAccount(string seller) => seller.ToPubDbAccountThatReferTo();

        /// <summary>The seller's private database account: the seller's own nick.</summary>
        public static string GetPrivateDbAccount(string seller) => seller;

        /// <summary>Whether the database account is the seller's public one.</summary>
        public static bool IsPub(string dbAccount, string seller) => dbAccount == GetPublicDbAccount(seller);

        /// <summary>The nick as the chat client writes an account id: with its "cntaobao" site prefix.</summary>
        public static string ToAccountIDFormat(string nick) => "cntaobao" + nick;
    }
}
