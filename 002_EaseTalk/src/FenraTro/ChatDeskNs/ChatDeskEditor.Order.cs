using ErenLib;
using Newtonsoft.Json.Linq;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// What the order and logistics tabs put into the chat input box (fee notes, traces,
    /// addresses). The input box is the host's (Qianniu), not rebuilt here: each action is only
    /// logged.
    /// </summary>
    public partial class ChatDeskEditor
    {
        /// <summary>Sends the text to the current buyer; extra: the host's message options (the callers pass none).</summary>
        public void Send(string text, JObject extra)
        {
            EnterText(text, true);
        }

        /// <summary>Puts the text into the input box as a quote; append: after what is there; focus: the input box takes the focus.</summary>
        public void QuoteText(string text, bool append, bool focus, JObject extra)
        {
            Log.Info("ChatDeskEditor.QuoteText for " + _desk.Seller + " (append " + append + ", focus " + focus + "): " + text);
        }

        /// <summary>Puts the text into the input box and gives it the focus; append: after what is there; toEnd: the caret goes after it.</summary>
        public void Focus(string text, bool append, bool toEnd)
        {
            Log.Info("ChatDeskEditor.Focus for " + _desk.Seller + " (append " + append + ", to end " + toEnd + "): " + text);
        }

        /// <summary>Inserts the text at the caret of the input box.</summary>
        public void ShowAtCursor(string text)
        {
            Log.Info("ChatDeskEditor.ShowAtCursor for " + _desk.Seller + ": " + text);
        }
    }
}
