using AiTalker.ChromeNs;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChromeDebuggerV2;
using ErenLib.Misc;
using MasterDevs.ChromeDevTools;
using MasterDevs.ChromeDevTools.Protocol.Runtime;
using System;
using System.Collections.Generic;

namespace EaseTalk.FenraTro.ChromeDebugger {
    /// <summary>
    /// The chat-record page of a desk, in the chat client's embedded Chrome found through the
    /// desk's chat-record window. Every 300 ms it reads the page's HTML and the desk's current
    /// buyer: a changed page raises EvHtmlChanged (and EvRecieveNew when the buyer is the same),
    /// another buyer raises EvBuyerSwitched, no buyer any more raises EvBuyerClosed, and the
    /// window gone (the chat client closed) raises EvChromeExit. The page's session closing
    /// raises the connector's EvClosed.
    /// </summary>
    class ChatRecordChrome : ChromeConnector, IDisposable {
        event EventHandler<HtmlChangedEventArgs> EvHtmlChanged;
        event EventHandler<BuyerSwitchedEventArgs> EvBuyerSwitched;
        event EventHandler<Helper.BuyerEventArgs> EvBuyerClosed;
        event EventHandler<RecieveNewMessageEventArgs> EvRecieveNew;
        event EventHandler<ChromeAdapterEventArgs> EvChromeExit;
        readonly ChatDesk _desk;
        readonly int _hwnd;
        readonly NoReEnterTimer _timer;

        public string CachedHtml { get; private set; } = "";
        public string PreBuyer { get; private set; }
        public string CurBuyer { get; private set; }

        public ChatRecordChrome(ChatDesk desk) : base(desk, ChromeOperator.GetDebuggerPort(desk.Automator.ChatRecordChromeHwnd.CachedMaybe), "ChatRecordChrome") {
            _desk = desk;
            _hwnd = desk.Automator.ChatRecordChromeHwnd.CachedMaybe;
            _timer = new NoReEnterTimer(Poll, 300, 0);
        }

        protected override ChromeOperator CreateChromeOperator(string url) {
            var urls = new HashSet<string> { "chrome-error://chromewebdata/", "about:blank" };
            return new ChromeOperator(url, urls, false);
        }

        void Poll() {
            if (!WinApi.IsWindow(_hwnd)) {
                _timer.Dispose();
                EvChromeExit?.Invoke(this, new ChromeAdapterEventArgs { Title = "ChatRecordChrome" });
                return;
            }
            var buyer = _desk.GetCurrentBuyer();
            bool switched = buyer != CurBuyer;
            if (switched) {
                PreBuyer = CurBuyer;
                CurBuyer = buyer;
                if (buyer == null)
                    EvBuyerClosed?.Invoke(this, new Helper.BuyerEventArgs { Buyer = PreBuyer });
                else
                    EvBuyerSwitched?.Invoke(this, new BuyerSwitchedEventArgs());
            }
            var html = ReadHtml();
            if (html != null && html != CachedHtml) {
                CachedHtml = html;
                EvHtmlChanged?.Invoke(this, new HtmlChangedEventArgs());
                if (!switched)
                    EvRecieveNew?.Invoke(this, new RecieveNewMessageEventArgs());
            }
        }

        /// <summary>The page's whole HTML; null while the page is not there or does not answer.</summary>
        string ReadHtml() {
            var op = ChromOp;
            if (op == null || !op.SendCommandSafe(out var response, new EvaluateCommand { Expression = "document.documentElement.outerHTML", ReturnByValue = true }))
                return null;
            return (response as CommandResponse<EvaluateCommandResponse>)?.Result?.Result?.Value?.ToString();
        }

        public void AddHandler_EvHtmlChanged(EventHandler<HtmlChangedEventArgs> h) => EvHtmlChanged += h;
        public void RemoveHandler_EvHtmlChanged(EventHandler<HtmlChangedEventArgs> h) => EvHtmlChanged -= h;
        public void AddHandler_EvBuyerSwitched(EventHandler<BuyerSwitchedEventArgs> h) => EvBuyerSwitched += h;
        public void RemoveHandler_EvBuyerSwitched(EventHandler<BuyerSwitchedEventArgs> h) => EvBuyerSwitched -= h;
        public void AddHandler_EvBuyerClosed(EventHandler<Helper.BuyerEventArgs> h) => EvBuyerClosed += h;
        public void RemoveHandler_EvBuyerClosed(EventHandler<Helper.BuyerEventArgs> h) => EvBuyerClosed -= h;
        public void AddHandler_EvRecieveNew(EventHandler<RecieveNewMessageEventArgs> h) => EvRecieveNew += h;
        public void RemoveHandler_EvRecieveNew(EventHandler<RecieveNewMessageEventArgs> h) => EvRecieveNew -= h;
        public void AddHandler_EvChromeExit(EventHandler<ChromeAdapterEventArgs> h) => EvChromeExit += h;
        public void RemoveHandler_EvChromeExit(EventHandler<ChromeAdapterEventArgs> h) => EvChromeExit -= h;

        public void Dispose() {
            _timer.Dispose();
            ChromOp?.Session.Dispose();
        }
    }
}
