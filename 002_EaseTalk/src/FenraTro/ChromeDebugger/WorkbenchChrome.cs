/*
 * Two ChromeConnector subclasses that differ in how they reach a DevTools target. WorkbenchChrome
 * builds an operator for the given url and can run scripts in the page to test a selector or
 * navigate. QnSdkChrome searches the debugger sessions for one on which a QnSkdCommander can be
 * created. It then forwards its commands to that commander and re-raises its buyer and trade-focus
 * events. Until such a session is found, or after it closes, each command returns an empty or
 * false default.
 */
using AiTalker.ChromeNs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.FenraTro.ChromeDebugger {
    class WorkbenchChrome : ChromeConnector {
        public WorkbenchChrome(ChatDeskNs.ChatDesk desk, int port, string title) : base(desk, port, title) {
        }

        protected override ChromeOperator CreateChromeOperator(string url) {
            var urls = new HashSet<string> { "chrome-error://chromewebdata/", "about:blank" };
            var svc = new ChromeOperator(url, urls, false);
            return svc;
        }
        bool Rdy(string select) {
            bool re = false;
            if (IsChromeOk) {
                // The trimmed selector is JavaScript-string-encoded so that a quote in it cannot
                // end the single-quoted literal. The script is only evaluated while the chrome is
                // ok; otherwise the method returns false.
                var script = $@"(function() {{
						return {{
						    ok: $('{System.Web.HttpUtility.JavaScriptStringEncode(select.Trim())}').ready,
                        }};	
					}})()";
                re = ChromOp.EvaluateScriptGetBoolValue(script);
            }

            return re;
        }
        public bool Nav(string url) {
            bool re = false;
            if (IsChromeOk) {
                // The url is encoded for the same reason. The result is whatever
                // EvaluateScriptGetBoolValue reports for the assignment.
                var cmd = string.Format(@"document.location.href='{0}'", System.Web.HttpUtility.JavaScriptStringEncode(url));
                re = ChromOp.EvaluateScriptGetBoolValue(cmd);
            }
            return re;
        }
    }

    public class QnSdkChrome : ChromeConnector, Helper.IQnSdkCommander {
        public event EventHandler<Helper.BuyerEventArgs> EvBuyerClosed;
        public event EventHandler<Helper.BuyerEventArgs> EvBuyerJoined;
        public event EventHandler<Helper.TradeFocusEventArgs> EvTradeFocusChanged;
        ChromeOperator _svc;
        Helper.QnSkdCommander _sdkCmd;
        /// <summary>
        /// Sessions are matched against these entries by title, not by url, when the search falls
        /// back to enumerating sessions.
        /// </summary>
        static List<string> _blackWsUrl = new List<string> { "about:blank", @"http://localhost:82/Workbench_new/workbench/Facebook/LandPage/NewLand.aspx/NewLand.aspx", "Default Page" };
        static QnSdkChrome _testHost;
        public List<string> GetContactList() {
            return _sdkCmd == null ? new List<string>() : _sdkCmd.GetContactList();
        }
        public string GetCurrentBuyer() {
            return _sdkCmd == null ? "" : _sdkCmd.GetCurrentBuyer();
        }
        public bool Chat(string a) {
            var re = _sdkCmd != null && _sdkCmd.Chat(a);
            return re;
        }
        public bool InsertRichTextToEditor(string txt, string buyer) {
            var re = _sdkCmd != null && _sdkCmd.InsertRichTextToEditor(txt, buyer);
            return re;
        }
        public bool InsertPlainTextToEditor(string a, string b) {
            var re = _sdkCmd != null && _sdkCmd.InsertPlainTextToEditor(a, b);
            return re;
        }
        public Helper.TradeFocusEventArgs GetTradeFocusOfCurrentBuyer() {
            return _sdkCmd == null ? new Helper.TradeFocusEventArgs { } : _sdkCmd.GetTradeFocusOfCurrentBuyer();
        }
        protected override ChromeOperator CreateChromeOperator(string url) {
            // If a commander is found, relays and a closed handler are attached. The handler
            // clears the commander and disposes the session, which sends later commands back to
            // their defaults. If none is found, null is returned.
            _svc = GetQnSdkService(url, out _sdkCmd);
            if (_sdkCmd != null) {
                _sdkCmd.EvBuyerClosed += Relay_EvBuyerClosed;
                _sdkCmd.EvSdkBuyerJoined += Relay_EvBuyerJoined;
                _sdkCmd.EvTradeFocusChanged += Relay_EvTradeFocusChanged;
                AddHandler_EvClosed((o, e) => { _sdkCmd = null; if (_svc != null) { _svc.Session.Dispose(); _svc = null; } });
            } else {
                _svc = null;
            }
            return _svc;
        }
        /// <summary>
        /// The search runs in two stages. First, Create is given the url and the list of urls to
        /// pass over, and it also outputs the session list. If the operator it returns yields no
        /// commander, each listed session is tried in order, and the first that yields one wins. If
        /// none does, the method returns null and sdkCmd stays null.
        /// </summary>
        ChromeOperator GetQnSdkService(string url, out Helper.QnSkdCommander sdkCmd) {
            sdkCmd = null;
            var urls = new List<string> { "chrome-error://chromewebdata/", "about:blank", "http://localhost:1314/", "Default Page" };
            List<ChromeOperator.WebSocketSessionInfo> wsUrls;
            var svc = ChromeOperator.Create(url, urls, out wsUrls);
            if (svc != null) {
                sdkCmd = Helper.QnSkdCommander.Create(svc);
                if (sdkCmd != null)
                    return svc;
            }
            // The session list may be null, in which case the fallback stage is skipped.
            if (wsUrls != null) {
                FilterBlackWsUrl(wsUrls);
                foreach (var i in wsUrls) {
                    svc = ChromeOperator.Create(i.WebSocketDebuggerUrl, i.Title);
                    sdkCmd = Helper.QnSkdCommander.Create(svc);
                    if (sdkCmd != null)
                        return svc;
                }
            }
            return null;
        }
        private void FilterBlackWsUrl(List<ChromeOperator.WebSocketSessionInfo> urls) {
            // List.Contains uses default string equality, so a title is removed only on an exact,
            // case-sensitive match.
            urls.RemoveAll(x => _blackWsUrl.Contains(x.Title));
        }

        public static void Test() {
        }

        /// <summary>
        /// These relays pass on the commander's sender unchanged, so subscribers see the commander
        /// as sender rather than this object.
        /// </summary>
        void Relay_EvBuyerClosed(object sender, Helper.BuyerEventArgs e) {
            EvBuyerClosed?.Invoke(sender, e);
        }
        void Relay_EvBuyerJoined(object sender, Helper.BuyerEventArgs e) {
            EvBuyerJoined?.Invoke(sender, e);
        }
        void Relay_EvTradeFocusChanged(object sender, Helper.TradeFocusEventArgs e) {
            EvTradeFocusChanged?.Invoke(sender, e);
        }
    }
}
