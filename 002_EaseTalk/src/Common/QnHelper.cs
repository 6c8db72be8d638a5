using EaseTalkClientServerShare;

namespace EaseTalk.Common
{
    /// <summary>
    /// Qianniu (the seller chat client) specifics used by the chat records.
    /// </summary>
    public static partial class QnHelper
    {
        /// <summary>
        /// Whether the seller-side "手办" header fix of copied chat text is on. The setting behind
        /// it is not in the repository, so it is off.
        /// </summary>
        public static bool IsSellerShoubanOn()
        {
            return false;
        }

        /// <summary>
        /// Text shown for a Qianniu emoji key; the caller writes the opening '['. The key-to-name
        /// table is not in the repository, so the key itself names the emoji.
        /// </summary>
        public static string GetQianNiuDescByEmojiKey(string key)
        {
            return key + "]";
        }

        /// <summary>The seller's main nick from a Qianniu uid ("cntaobao" + nick).</summary>
        public static string GetSellNameFromUid(string uid)
        {
            var nick = uid != null && uid.StartsWith("cntaobao") ? uid.Substring("cntaobao".Length) : uid;
            return TbNickHelper.GetMainPart(nick);
        }
    }
}
