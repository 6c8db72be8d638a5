using EaseTalkClientServerShare;

namespace EaseTalk.Common.Account
{
    /// <summary>
    /// Seller accounts and the database accounts named after them.
    /// </summary>
    public static partial class AccountHelper
    {
        /// <summary>The shop (main) account of a seller nick.</summary>
        public static string GetMainAccount(string seller)
        {
            return TbNickHelper.GetMainPart(seller);
        }
    }
}
