namespace EaseTalk.Common.Account
{
    /// <summary>
    /// The names the robot code uses for a seller's database account.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>The database account the seller's shop data is kept under.</summary>
        public static string GetDbAccount(string seller) => seller.ToPubDbAccountThatReferTo();

        public static string BHPJEDKEEOBNPKMHJENIMMIIDLPFBMCOBBHK(this string seller) => seller.ToPubDbAccountThatReferTo();

        public static string GetAccountFromWangwangId(string seller) => seller.ToPubDbAccountThatReferTo();

        /// <summary>The shop (main) account of the seller.</summary>
        public static string GetAccountNameOrCreator(string seller) => GetMainAccount(seller);

        public static string GetOrginalId(string seller) => GetMainAccount(seller);

        /// <summary>The member's own database account: the one given.</summary>
        public static string GetMemberDbAccount(string dbAccount) => dbAccount;

        /// <summary>The database account of the team (shop) the account belongs to.</summary>
        public static string GetTeamDbAccount(string dbAccount) => dbAccount.GetQn().ToPubDbAccountThatReferTo();
    }
}
