namespace EaseTalk.Common
{
    /// <summary>
    /// Taobao nicks: a sub-account is written "shop:agent", and its main part is the shop's nick
    /// before the first ':'.
    /// </summary>
    public static partial class TbNickHelper
    {
        public static string GetMainPart(string nick)
        {
            if (nick == null) return null;
            int idx = nick.IndexOf(':');
            return (idx < 0 ? nick : nick.Substring(0, idx)).Trim();
        }

        /// <summary>Whether both nicks belong to the same shop (same main part).</summary>
        public static bool IsSameShopAccount(string nick1, string nick2)
        {
            return GetMainPart(nick1) == GetMainPart(nick2);
        }
    }
}
