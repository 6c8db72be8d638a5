/*
 * Wraps a ChatRecordChrome behind the IChatRecordChrome interface, creating it only if the
 * chat-record window handle cached by the desk's automator is connectable. If the check fails, the
 * inner object stays null and every member falls back to a default: CachedHtml returns an empty
 * string, PreBuyer and CurBuyer return null, IsChromeOk returns false, and handler registration
 * and Dispose do nothing.
 */
using AiTalker.ChromeNs;
using System;

namespace EaseTalk.FenraTro.ChromeDebugger {
    class ChatRecordChromeWraper : ChromeDebuggerV2.IChatRecordChrome {
        ChatRecordChrome _chrome;
        public ChatRecordChromeWraper(ChatDeskNs.ChatDesk desk) {
            // The connectability check runs only once, here, so a window that becomes connectable
            // later is not picked up by this instance; callers should test IsChromeOk.
            if (ChromeOperator.Connectable(desk.Automator.ChatRecordChromeHwnd.CachedMaybe)) {
                _chrome = new ChatRecordChrome(desk);

            }
        }
        public string CachedHtml => _chrome?.CachedHtml??"";
        public string PreBuyer => _chrome?.PreBuyer;
        public string CurBuyer => _chrome?.CurBuyer;
        public bool IsChromeOk => _chrome?.IsChromeOk ?? false;
        public void AddHandler_EvBuyerSwitched(EventHandler<ChromeDebuggerV2.BuyerSwitchedEventArgs> h) => _chrome?.AddHandler_EvBuyerSwitched(h);
        public void RemoveHandler_EvBuyerSwitched(EventHandler<ChromeDebuggerV2.BuyerSwitchedEventArgs> h) => _chrome?.RemoveHandler_EvBuyerSwitched(h);
        /// <summary>
        /// Unlike the others, this is a real C# event, but it keeps no handler list of its own:
        /// without an inner chrome, add and remove are dropped and the handler never fires.
        /// </summary>
        public event EventHandler<Helper.BuyerEventArgs> EvBuyerClosed { add => _chrome?.AddHandler_EvBuyerClosed(value); remove => _chrome?.RemoveHandler_EvBuyerClosed(value); }
        public void AddHandler_EvHtmlChanged(EventHandler<ChromeDebuggerV2.HtmlChangedEventArgs> h) => _chrome?.AddHandler_EvHtmlChanged(h);
        public void RemoveHandler_EvHtmlChanged(EventHandler<ChromeDebuggerV2.HtmlChangedEventArgs> h) => _chrome?.RemoveHandler_EvHtmlChanged(h);
        public void AddHandler_EvRecieveNew(EventHandler<ChromeDebuggerV2.RecieveNewMessageEventArgs> h) => _chrome?.AddHandler_EvRecieveNew(h);
        public void RemoveHandler_EvRecieveNew(EventHandler<ChromeDebuggerV2.RecieveNewMessageEventArgs> h) => _chrome?.RemoveHandler_EvRecieveNew(h);
        public void AddHandler_EvClosed(EventHandler<ChromeAdapterEventArgs> h) => _chrome?.AddHandler_EvClosed(h);
        public void RemoveHandler_EvClosed(EventHandler<ChromeAdapterEventArgs> h) => _chrome?.RemoveHandler_EvClosed(h);
        public void AddHandler_EvChromeExit(EventHandler<ChromeAdapterEventArgs> h) => _chrome?.AddHandler_EvChromeExit(h);
        public void RemoveHandler_EvChromeExit(EventHandler<ChromeAdapterEventArgs> h) => _chrome?.RemoveHandler_EvChromeExit(h);
        public void Dispose() {
            _chrome?.Dispose();
        }
    }
}
