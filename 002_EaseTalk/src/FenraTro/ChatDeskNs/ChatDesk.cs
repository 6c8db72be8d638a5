using ErenLib;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// One seller's chat window in the chat client (Qianniu).
    /// </summary>
    public partial class ChatDesk
    {
        /// <summary>The seller nick logged in to the window.</summary>
        public string Seller { get; }

        public string SellerMainNick => TbNickHelper.GetMainPart(Seller);

        public ChatDesk(string seller)
        {
            Seller = seller;
        }

        /// <summary>Manual test hook: writes the desk to the log.</summary>
        public void Test()
        {
            Log.Info("ChatDesk.Test: Seller=" + Seller);
        }

        /// <summary>
        /// Sends text to nick through the chat client. Typing into the chat client is the host's
        /// part, which is not rebuilt here, so the text is only logged.
        /// </summary>
        public static void SendText(string nick, string text)
        {
            Log.Info("ChatDesk.SendText to " + nick + ": " + text);
        }
    }
}
