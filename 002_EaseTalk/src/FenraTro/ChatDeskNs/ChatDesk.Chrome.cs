using EaseTalk.FenraTro.ChromeDebugger;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        private ChatRecordFromChrome _chromeChatRecord;

        /// <summary>
        /// The desk's chat record read from the chat client's chat-record page (the fetch method
        /// ToWndText), made on first use; null while the seller's window is not found.
        /// </summary>
        public ChatRecordFromChrome ChromeChatRecord => _chromeChatRecord
            ?? (Automator == null ? null : _chromeChatRecord = new ChatRecordFromChrome(new ChatRecordChromeWraper(this), Seller));
    }
}
