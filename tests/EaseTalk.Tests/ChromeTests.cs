using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AiTalker.ChromeNs;
using EaseTalk.FenraTro.ChromeDebugger;
using EaseTalk.FenraTro.ChromeDebugger.Helper;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChromeDebuggerV2;
using EaseTalk.Common;
using EaseTalk.HistoryChatRecord;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The chat client's embedded Chrome, driven over the DevTools websocket: the Qianniu SDK page
    /// answers every script by writing its reply into localStorage, which comes back as DOMStorage
    /// events. The page is played by a loopback peer made here.
    /// </summary>
    public class ChromeTests
    {
        /// <summary>
        /// A DevTools endpoint on a free loopback port: GET /json lists the pages, and a websocket
        /// on /devtools/page/N is page N. Every command is answered; a Runtime.evaluate is also
        /// handed to the script of the page (by title), which returns the storage writes (key, value) it makes.
        /// </summary>
        class FakeDevTools : IDisposable
        {
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            readonly List<(string title, string url)> _pages;
            readonly Func<string, string, IEnumerable<(string, string)>> _script;
            readonly Func<JObject, JObject> _reply;
            Stream _lastPage;
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public FakeDevTools(List<(string title, string url)> pages, Func<string, string, IEnumerable<(string, string)>> script, Func<JObject, JObject> reply = null)
            {
                _pages = pages;
                _script = script;
                _reply = reply ?? (_ => new JObject { ["result"] = new JObject() });
                _listener.Start();
                new Thread(() => { try { while (true) { var c = _listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } } catch (Exception) { } }) { IsBackground = true }.Start();
            }

            void Serve(TcpClient client)
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
                    var path = head.ToString().Split(' ')[1];
                    var key = Regex.Match(head.ToString(), @"Sec-WebSocket-Key: *(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                    if (key == "")
                    {
                        var body = new JArray(_pages.Select((p, i) => new JObject { ["title"] = p.title, ["url"] = p.url, ["webSocketDebuggerUrl"] = $"ws://127.0.0.1:{Port}/devtools/page/{i}" })).ToString();
                        var bytes = Encoding.UTF8.GetBytes(body);
                        Write(stream, Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
                        Write(stream, bytes);
                        return;
                    }
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    Write(stream, Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
                    var page = int.Parse(path.Split('/').Last());
                    _lastPage = stream;
                    string text;
                    while ((text = ReadFrame(stream)) != null)
                    {
                        var cmd = JObject.Parse(text);
                        var reply = _reply(cmd);
                        reply["id"] = cmd["id"];
                        SendFrame(stream, reply.ToString());
                        if ((string)cmd["method"] == "Runtime.evaluate")
                            foreach (var (k, v) in _script(_pages[page].title, (string)cmd["params"]["expression"]))
                                SendStorageEvent(stream, "domStorageItemAdded", k, v);
                    }
                }
            }

            /// <summary>The page last opened writes key again, as the SDK does for an event.</summary>
            public void Update(string key, string value) => SendStorageEvent(_lastPage, "domStorageItemUpdated", key, value);

            static void SendStorageEvent(Stream stream, string ev, string key, string value)
            {
                SendFrame(stream, new JObject
                {
                    ["method"] = "DOMStorage." + ev,
                    ["params"] = new JObject { ["storageId"] = new JObject { ["securityOrigin"] = "https://qn.example", ["isLocalStorage"] = true }, ["key"] = key, ["newValue"] = value, ["oldValue"] = "" }
                }.ToString());
            }

            static string ReadFrame(Stream s)
            {
                var b0 = s.ReadByte();
                if (b0 < 0 || (b0 & 0x0f) == 8) return null;
                long len = s.ReadByte() & 0x7f;
                if (len == 126) len = (s.ReadByte() << 8) | s.ReadByte();
                else if (len == 127) { len = 0; for (var i = 0; i < 8; i++) len = (len << 8) | (uint)s.ReadByte(); }
                var mask = Read(s, 4);
                var payload = Read(s, (int)len);
                for (var i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];
                return Encoding.UTF8.GetString(payload);
            }

            static byte[] Read(Stream s, int n)
            {
                var buf = new byte[n];
                for (var got = 0; got < n;) got += s.Read(buf, got, n - got);
                return buf;
            }

            static void SendFrame(Stream s, string text)
            {
                var payload = Encoding.UTF8.GetBytes(text);
                var head = new List<byte> { 0x81 };
                if (payload.Length < 126) head.Add((byte)payload.Length);
                else { head.Add(126); head.Add((byte)(payload.Length >> 8)); head.Add((byte)payload.Length); }
                lock (s) { Write(s, head.ToArray()); Write(s, payload); }
            }

            static void Write(Stream s, byte[] bytes) => s.Write(bytes, 0, bytes.Length);

            public void Dispose() => _listener.Stop();
        }

        /// <summary>The Qianniu page script: the call's name, its reply key and (for a subscription) its event key and event.</summary>
        static readonly Regex JsCall = new Regex(@"^(\w+)\(""([^""]*)"", ""([^""]*)""(?:, ""##ERROR##\*"", ""(\w+)"")?");

        /// <summary>Only the page titled "sdk" is logged in; elsewhere every call answers with the error prefix.</summary>
        static IEnumerable<(string, string)> QnPage(string page, string js, Dictionary<string, string> eventKeys)
        {
            var m = JsCall.Match(js);
            var fn = m.Groups[1].Value;
            var key = m.Groups[2].Value;
            if (page != "sdk" || fn == "EtSwitchContact")
                return new[] { (key, "##ERROR##*no such contact") };
            if (fn == "EtSubscribeCefEvent")
            {
                eventKeys[m.Groups[4].Value] = m.Groups[3].Value;
                return new[] { (key, "") };
            }
            if (fn == "EtGetJsHostOrWkHost") return new[] { (key, "{\"uid\":\"cntaobaobuyer1\"}") };
            if (fn == "EtGetContacts") return new[] { (key, "{\"contacts\":[\"cntaobaoa\",\"b\"]}") };
            if (fn == "EtGetContactTrade") return new[] { (key, "{\"user\":\"cntaobaobuyer1\",\"gids\":[\"7\"]}") };
            return new (string, string)[0];
        }

        [Fact]
        public void QnSdkChrome_FindsTheLoggedInPageAndReadsRepliesAndEvents()
        {
            var eventKeys = new Dictionary<string, string>();
            var pages = new List<(string, string)> { ("blank", "about:blank"), ("Default Page", "http://x/"), ("login", "https://qn.example/login"), ("sdk", "https://qn.example/sdk") };
            using (var devTools = new FakeDevTools(pages, (p, js) => QnPage(p, js, eventKeys)))
            {
                var sdk = new QnSdkChrome();
                sdk.Connect(devTools.Port);

                Assert.True(sdk.IsChromeOk);
                Assert.Equal("sdk", sdk.ChromOp.Session.Title);
                Assert.Equal("buyer1", sdk.GetCurrentBuyer());
                Assert.Equal(new List<string> { "a", "b" }, sdk.GetContactList());
                var focus = sdk.GetTradeFocusOfCurrentBuyer();
                Assert.Equal(("buyer1", "7"), (focus.Buyer, focus.Gid));
                // A reply that starts with the error prefix is a failed call.
                Assert.False(sdk.Chat("nobody"));

                var closed = new ManualResetEventSlim();
                string closedBuyer = null;
                sdk.EvBuyerClosed += (o, e) => { closedBuyer = e.Buyer; closed.Set(); };
                devTools.Update(eventKeys["onContactClosed"], "{\"contact\":\"cntaobaobuyer2\"}");
                Assert.True(closed.Wait(5000));
                Assert.Equal("buyer2", closedBuyer);
            }
        }

        [Fact]
        public void QnSdkChrome_WithoutALoggedInPageOrABrowser_AnswersEmpty()
        {
            var pages = new List<(string, string)> { ("login", "https://qn.example/login") };
            using (var devTools = new FakeDevTools(pages, (p, js) => QnPage(p, js, new Dictionary<string, string>())))
            {
                var sdk = new QnSdkChrome();
                sdk.Connect(devTools.Port);
                Assert.False(sdk.IsChromeOk);
                Assert.Equal("", sdk.GetCurrentBuyer());
                Assert.Empty(sdk.GetContactList());
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var none = new QnSdkChrome();
            none.Connect(freePort);
            Assert.False(none.IsChromeOk);
        }

        [Fact]
        public void DomStorageHelper_ReadsTheOriginsSnapshotOnceAndFailsOnAnErrorReply()
        {
            var pages = new List<(string, string)> { ("sdk", "https://qn.example/sdk") };
            Func<JObject, JObject> reply = cmd =>
            {
                if ((string)cmd["method"] != "DOMStorage.getDOMStorageItems") return new JObject { ["result"] = new JObject() };
                if ((string)cmd["params"]["storageId"]["securityOrigin"] != "https://qn.example")
                    return new JObject { ["error"] = new JObject { ["code"] = -32000, ["message"] = "Frame not found" } };
                return new JObject { ["result"] = new JObject { ["entries"] = new JArray(new JArray("k", "v"), new JArray("bad")) } };
            };
            using (var devTools = new FakeDevTools(pages, (p, js) => new (string, string)[0], reply))
            {
                var op = ChromeOperator.Create($"http://127.0.0.1:{devTools.Port}", new List<string>(), out var sessions);
                Assert.Single(sessions);
                Assert.True(op.Storage.TryGetValue("https://qn.example", "k", out var v));
                Assert.Equal("v", v);
                // An entry that is not a [key, value] pair is skipped.
                Assert.False(op.Storage.TryGetValue("https://qn.example", "bad", out _));
                var ex = Assert.Throws<Exception>(() => op.Storage.TryGetValue("https://other.example", "k", out _));
                Assert.Equal("Frame not found", ex.Message);
                // A removed key is gone from the cache.
                Assert.True(op.Storage.RemoveItem("https://qn.example", "k"));
                Assert.False(op.Storage.TryGetValue("https://qn.example", "k", out _));
                op.Session.Dispose();

                // An event before the first read leaves the snapshot to be read.
                var op2 = ChromeOperator.Create($"http://127.0.0.1:{devTools.Port}", new List<string>(), out _);
                var updated = new ManualResetEventSlim();
                op2.Storage.EvItemUpdate += (o, e) => updated.Set();
                devTools.Update("u", "1");
                Assert.True(updated.Wait(5000));
                Assert.True(op2.Storage.TryGetValue("https://qn.example", "k", out v));
                Assert.Equal("v", v);
                op2.Session.Dispose();
            }
        }
        /// <summary>The chat-record page of a desk, changed by the test.</summary>
        class FakeChatRecordPage : IChatRecordChrome
        {
            EventHandler<HtmlChangedEventArgs> _htmlChanged;
            public string CachedHtml { get; set; } = "";
            public void AddHandler_EvHtmlChanged(EventHandler<HtmlChangedEventArgs> h) => _htmlChanged += h;
            public void AddHandler_EvBuyerSwitched(EventHandler<BuyerSwitchedEventArgs> h) { }
            public void Change(string html) { CachedHtml = html; _htmlChanged?.Invoke(this, new HtmlChangedEventArgs()); }
        }

        static string Msg(string cls, string nick, DateTime t, string text) =>
            $"<div class='list {cls}' data-nick='{nick}' data-tick='{(long)(t.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds}'><div class='cell'><span>{text}</span></div></div>";

        [Fact]
        public void ChatRecordFromChrome_KeepsThePageAsDialogAndImportsOnlyTurnsAfterACoworker()
        {
            var buyer = "buyer" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var t = DateTime.Now.AddHours(-1);
            var page = new FakeChatRecordPage();
            var record = new ChatRecordFromChrome(page, "shopz:ann");
            var imported = new List<QuestionAnswerPair>();
            EventHandler<ChatRecordChangedEventArgs> added = (o, e) => { lock (imported) imported.AddRange(e.QAList.Where(qa => qa.QuestionStaments.First().Speaker == buyer)); };
            var changed = 0;
            record.EvChatRecordChanged += (o, e) => changed++;
            var synChatRec = Params.Robot.IsSynChatRec;
            Params.Robot.IsSynChatRec = false;
            ChatRecordManager.EvAddedQAPair += added;
            try
            {
                page.Change("<div id='record-list'>" + Msg("list-other", buyer, t, "有货吗") + Msg("list-self", "shopz:bob", t.AddMinutes(1), "有的")
                    + Msg("list-other", buyer, t.AddMinutes(2), "发什么快递") + Msg("list-self", "shopz:ann", t.AddMinutes(3), "中通")
                    + Msg("list-other", buyer, t.AddMinutes(4), "好的") + Msg("list-other", buyer, t.AddMinutes(5), "谢谢") + "</div>");
            }
            finally
            {
                ChatRecordManager.EvAddedQAPair -= added;
                Params.Robot.IsSynChatRec = synChatRec;
            }

            Assert.Equal(1, changed);
            Assert.Equal(6, record.Dialog.Statements.Count);
            // The coworker's turn and all before it stay out of the store.
            Assert.Equal(new[] { "发什么快递" }, imported.Select(qa => qa.QuestionStaments.Single().Message));
            Assert.Equal(new[] { "好的", "谢谢" }, record.GetBuyerClickSendMsgsAfterSeller().Select(s => s.Message));
        }

        [Fact]
        public void ChatRecordFromChrome_CutsACoworkerTurnThatOpensThePageAndReadsNestedTextOnce()
        {
            var buyer = "buyer" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var t = DateTime.Now.AddHours(-1);
            var page = new FakeChatRecordPage();
            new ChatRecordFromChrome(page, "shopz:ann");
            var synChatRec = Params.Robot.IsSynChatRec;
            Params.Robot.IsSynChatRec = false;
            try
            {
                page.Change("<div id='record-list'>" + Msg("list-self", "shopz:bob", t, "在的") + Msg("list-other", buyer, t.AddMinutes(1), "有<span>红色</span>吗")
                    + Msg("list-self", "shopz:ann", t.AddMinutes(2), "有的") + "</div>");
            }
            finally
            {
                Params.Robot.IsSynChatRec = synChatRec;
            }

            Assert.Equal(new[] { "有红色吗", "有的" }, ChatRecordManager.GetDialogs("shopz:ann", buyer).Single().Statements.Select(s => s.Message));
        }
    }
}
