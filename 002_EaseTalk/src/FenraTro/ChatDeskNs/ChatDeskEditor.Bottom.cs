using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDeskEditor
    {
        /// <summary>The input box's text as it was when goods were last searched by it.</summary>
        public string LastSearhLinkKeyword { get; set; }

        /// <summary>
        /// The plain text in the input box (with the quoted message when withReference). Reading the
        /// input box is the host's part, which is not rebuilt here, so it is empty.
        /// </summary>
        public string GetPureText(bool withReference)
        {
            Log.Info("ChatDeskEditor.GetPureText for " + _desk.Seller + " (reference " + withReference + ")");
            return "";
        }
    }
}
