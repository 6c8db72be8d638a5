using EaseTalk.FenraTro.ChromeDebugger;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        private ChatRecordFromChrome _chromeChatRecord;

        private ChatRecordChromeWraper _chromeWraper;

        /// <summary>
        /// The desk's chat record read from the chat client's chat-record page (the fetch method
        /// ToWndText). While the page is not connected it is made again on each use, so a page that
        /// appears later is read; null while the seller's window is not found.
        /// </summary>
        public ChatRecordFromChrome ChromeChatRecord
        {
            get
            {
                lock (this)
                {
                    if ((_chromeWraper == null || !_chromeWraper.IsChromeOk) && Automator != null)
                    {
                        _chromeWraper?.Dispose();
                        _chromeWraper = new ChatRecordChromeWraper(this);
                        _chromeChatRecord = new ChatRecordFromChrome(_chromeWraper, Seller);
                    }
                    return _chromeChatRecord;
                }
            }
        }
    }
}
