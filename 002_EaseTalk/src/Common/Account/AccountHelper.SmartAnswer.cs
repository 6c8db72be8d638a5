namespace EaseTalk.Common.Account
{
    /// <summary>
    /// The names the V2 smart answers use for the database account of a seller.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>The database account a chat's seller (main name) answers under.</summary>
        public static string TryFixMainName(string sellerMainName) => GetDbAccount(sellerMainName);

        public static string GetSellerCodeFromSeller(string seller) => GetDbAccount(seller);
    }
}
