using EaseTalkClientServerShare;

namespace EaseTalk.Common.Account
{
    public static partial class AccountHelper
    {
        /// <summary>The main nick of a nick ("shop" of "shop:agent").</summary>
        public static string GetMainNick(this string nick)
        {
            return TbNickHelper.GetMainPart(nick);
        }
    }
}
