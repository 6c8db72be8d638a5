namespace EaseTalk.Common.Account
{
    /// <summary>
    /// The shop whose team shortcuts a seller uses, as the shortcut lock names it: the main
    /// account of the public database account the seller refers to.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>The main account of the shop whose public data the seller uses (another shop's when shared).</summary>
        public static string GetSellerPubMain(string seller) => GetPublicDbAccount(seller).GetQn();

        /// <summary>The seller the shop's team shortcuts are imported for: the shop's main account itself.</summary>
        public static string GetSeller(string sellerPubMain) => sellerPubMain;
    }
}
