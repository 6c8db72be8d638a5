namespace EaseTalk.Common.Account
{
    /// <summary>
    /// The database accounts the seller's team (shared) and personal shortcut trees are kept under.
    /// </summary>
    public static partial class AccountHelper
    {
        public static string GetTeamDbConnectString(string seller) => GetPublicDbAccount(seller);

        public static string GetDbConnectString(string seller) => GetPrivateDbAccount(seller);

        public static string GetPublicShortcutDbPath(string seller) => GetPublicDbAccount(seller);

        public static string GetPrivateShortcutDbPath(string seller) => GetPrivateDbAccount(seller);
    }
}
