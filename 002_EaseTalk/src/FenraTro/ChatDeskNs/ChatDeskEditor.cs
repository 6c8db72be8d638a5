using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// Stand-in for the chat input box of one seller window in the chat client (Qianniu, a host
    /// that is not rebuilt here): what would be typed into it is only logged.
    /// </summary>
    public class ChatDeskEditor
    {
        private readonly ChatDesk _desk;

        public ChatDeskEditor(ChatDesk desk)
        {
            _desk = desk;
        }

        /// <summary>Replaces the text in the input box.</summary>
        public void SetText(string text)
        {
            Log.Info("ChatDeskEditor.SetText for " + _desk.Seller + ": " + text);
        }

        /// <summary>Types the text into the input box and, if sendToo, sends it.</summary>
        public void EnterText(string text, bool sendToo = false)
        {
            Log.Info("ChatDeskEditor.EnterText for " + _desk.Seller + " (send " + sendToo + "): " + text);
        }
    }
}
