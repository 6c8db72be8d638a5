namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDeskEditor
    {
        /// <summary>The input box's text as it was when goods were last searched by it.</summary>
        public string LastSearhLinkKeyword { get; set; }

        /// <summary>
        /// The plain text in the input box, read from its window as the desk's automator finds it;
        /// "" when the box is not found. That text holds no quoted message, whatever withReference.
        /// </summary>
        public string GetPureText(bool withReference)
        {
            return _desk.Automator?.GetInputText() ?? "";
        }
    }
}
