namespace EaseTalk.Common.Account
{
    /// <summary>
    /// The names the robot code uses for a seller's database account.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>The database account the seller's shop data is kept under.</summary>
        public static string GetDbAccount(string seller) => seller.ToPubDbAccountThatReferTo();

        public static string GetDbAccountBySeller(string seller) => GetDbAccount(seller);

        public static string GetAccountOfSeller(string seller) => GetDbAccount(seller);

        public static string GetAccountFromWangwangId(string seller) => seller.ToPubDbAccountThatReferTo();

        /// <summary>The shop (main) account of the seller.</summary>
        public static string GetAccountNameOrCreator(string seller) => GetMainAccount(seller);

        public static string GetOrginalId(string seller) => GetMainAccount(seller);

        /// <summary>The member's own database account: the one given.</summary>
        public static string GetMemberDbAccount(string dbAccount) => dbAccount;

        /// <summary>The database account of the team (shop) the account belongs to.</summary>
        public static string GetTeamDbAccount(string dbAccount) => dbAccount.GetQn().ToPubDbAccountThatReferTo();

        /// <summary>
        /// The database account the seller's own entries go under (for a sub-account, its alias
        /// rather than the shop's).
        /// </summary>
        public static string AliasDbAccountBySeller(string seller) => GetDbAccount(seller);

        /// <summary>The database account of the main account of the seller's shop.</summary>
        public static string DbAccountByAlias(string seller) => GetDbAccount(GetMainAccount(seller));

        /// <summary>Whether the signed-in user may work on the seller's data (QnHelper.Auth).</summary>
        public static bool CanAccessSellerData(this string seller) => QnHelper.Auth.IfHasPermit(seller);
    }
}
