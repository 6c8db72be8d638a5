namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        private ChatDeskEditor _editor;

        /// <summary>The chat input box of the seller's window in the chat client.</summary>
        public ChatDeskEditor Editor => _editor ?? (_editor = new ChatDeskEditor(this));
    }
}
