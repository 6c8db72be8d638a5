using System;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChromeDebugger;
using EaseTalk.FenraTro.ChromeDebugger.Helper;
using EaseTalk.HistoryChatRecord;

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

        /// <summary>
        /// Calls onChanged with the buyer's dialog each time the chat record read as 群聊记录读取方式 asks
        /// changes, until the window closes (the desk outlives it). With ToWndText that is the
        /// chat-record page's record, which the desk makes again while the page is not connected: on
        /// each buyer change the handler moves to the record the desk has now.
        /// </summary>
        public void WatchChatRecord(System.Windows.Window owner, Action<Dialog> onChanged)
        {
            if (Params.Robot.ChatRecordFetchMethod == Params.ChatRecordFetchMethodEnum.ToWndText)
            {
                ChatRecordFromChrome chrome = null;
                EventHandler<ChatRecordEventArgs> changed = (s, e) => onChanged(chrome.Dialog);
                EventHandler<BuyerChangedEventArgs> follow = (s, e) =>
                {
                    var now = ChromeChatRecord;
                    if (now == chrome) return;
                    if (chrome != null) chrome.EvChatRecordChanged -= changed;
                    chrome = now;
                    if (chrome != null) chrome.EvChatRecordChanged += changed;
                };
                follow(null, null);
                EvBuyerChanged += follow;
                owner.Closed += (s, e) =>
                {
                    EvBuyerChanged -= follow;
                    if (chrome != null) chrome.EvChatRecordChanged -= changed;
                };
            }
            else
            {
                var record = ChatRecord;
                EventHandler<ChatRecordEventArgs> changed = (s, e) => onChanged(record.Dialog);
                record.EvChatRecordChanged += changed;
                owner.Closed += (s, e) => record.EvChatRecordChanged -= changed;
            }
        }
    }
}
