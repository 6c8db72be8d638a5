namespace EaseTalk.Common.Account
{
    public static partial class AccountHelper
    {
        /// <summary>The db account the shop's buyer notes are kept under, shared by its accounts.</summary>
        public static string GetAccount(string seller) => GetDbAccount(seller);
    }
}
