/*
 * Sends requests to a web page through a Chrome operator and reads the answers back through the
 * page's DOM storage. Each request runs a page script function with a fresh GUID key and an error
 * prefix. When a storage item with that key is added, storage_ItemAdded moves its value into
 * _dict, and WaitForValue polls _dict until the value appears or a timeout passes. Event
 * subscriptions use two keys: one acknowledges the subscription the same way, and the other is
 * watched for additions and updates, which OnRecieveEvent turns into buyer and trade events. The
 * constructor requires the page to answer the host check; otherwise it throws and Create returns
 * null.
 */
using ErenLib.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EaseTalk.FenraTro.ChromeDebugger.Helper
{
    /// <summary>
    /// Public request methods block the calling thread while polling, for up to the default
    /// one-second timeout per request.
    /// </summary>
    class QnSkdCommander : IQnSdkCommander
    {
        private const string TAG = "QnSkdCommander";

        //-------------------------
        // 阿里planB通信：千牛Sdk
        public event EventHandler<BuyerEventArgs> EvSdkBuyerJoined;

        //-------------------------
        // Json数据格式

#pragma warning disable 0649 // 未赋值的字段

        class JsonContactChanged
        {
            public string newContact;
            public string oldContact;
        }

        class JsonContact
        {
            public string contact;          // 客户
        }

        class JsonTradeFocus
        {
            /// <summary>
            /// Only the first gid is used, both by the focus query and by the focus event.
            /// </summary>
            public string[] gids;
            public int type;
            public string user;             // 客户
        }

        class JsonContacts
        {
            public string[] contacts;
        }

        class JsonAcitveBuyer
        {
            public string uid;
        }
#pragma warning restore 0649
        //-------------------------

        readonly AiTalker.ChromeNs.ChromeOperator ChromeSvc;
        /// <summary>
        /// Answers that have arrived, keyed by request GUID; WaitForValue removes each entry as it
        /// reads it.
        /// </summary>
        readonly ConcurrentDictionary<string, string> _dict;            // <key, value>
        /// <summary>
        /// Keys of requests still awaiting an answer; only the key matters, and storage_ItemAdded
        /// removes it once the answer is stored.
        /// </summary>
        readonly ConcurrentDictionary<string, bool> _waitingDict;       // <key, 是否等待>
        /// <summary>
        /// Cached result of the host check; null means not yet asked, and after the first call the
        /// answer is reused without another request.
        /// </summary>
        bool? _isJsHost = null;

        /// <summary>
        /// Maps the storage key a subscribed event is written under to the event name, so
        /// OnRecieveEvent knows which payload format to parse.
        /// </summary>
        ConcurrentDictionary<string, string> _evGuidDict;       //<key, ev>
        readonly string _errorInitial;
        readonly string _cntaobao;
        // 买家离开对话
        public event EventHandler<BuyerEventArgs> EvBuyerClosed;            
        // 登录买家账号
        public event EventHandler<BuyerEventArgs> EvBuyerJoined;
        // 开启同买家交易
        public event EventHandler<TradeFocusEventArgs> EvTradeFocusChanged;


        /// <summary>
        /// Construction failures, including the not-logged-in exception, are logged and turned into
        /// a null return, so callers must check for null.
        /// </summary>
        public static QnSkdCommander Create(AiTalker.ChromeNs.ChromeOperator co)
        {
            QnSkdCommander _sdk = null;
            try
            {
                _sdk = new QnSkdCommander(co);
            }
            catch(Exception ex)
            {
                ErenLib.Log.Exception(ex, "构造千牛Sdk执行器失败", TAG);
            }
            return _sdk;
        }

        public bool IsJsHost()
        {
            if (_isJsHost == null)
            {
                // The answer content is discarded; only whether the page replied without an error
                // or timeout counts.
                _isJsHost = RecvProtocolString("EtGetJsHostOrWkHost", out _, "");
            }
            return _isJsHost ?? false;
        }
        /// <summary>
        /// 向千牛接触输入框，插入富本文内容(仅参考，不可使用！)
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="buyer"></param>
        /// <returns></returns>
        public bool InsertRichTextToEditor(string txt, string buyer)
        {
            return InsertContents(txt, buyer, true);
        }

        public bool InsertPlainTextToEditor(string txt, string buyer)
        {
            return InsertContents(txt, buyer, false);
        }

        /// <summary>
        /// 获得同当前客户端相关的交易gid
        /// </summary>
        /// <returns></returns>
        public TradeFocusEventArgs GetTradeFocusOfCurrentBuyer()
        {
            // Both a failed request and a payload without gids give null.
            if (TryGetEtTradeFocus(out var jtf))
            {
                if (jtf != null && jtf.gids != null && jtf.gids.Length>0)
                    return new TradeFocusEventArgs { Buyer = RemoveAliPreFexs(jtf.user), Gid = jtf.gids[0] };
            }
            return null;
        }

        /// <summary>
        /// 打开聊天窗口
        /// </summary>
        /// <param name="buyer"></param>
        /// <returns></returns>
        public bool Chat(string buyer)
        {
            // The buyer is JSON-quoted here, and GenMessageSendJs JSON-quotes its param again, so
            // the page receives the quoted text as its string argument.
            bool b = RecvProtocolString("EtSwitchContact", out var _, JsonConvert.ToString(buyer));
            return b;
        }

        /// <summary>
        /// 获得联系人列表
        /// </summary>
        /// <returns></returns>
        public List<string> GetContactList()
        {
            // Returns an empty list, never null, on a failed request or any error.
            List<string> l = new List<string>();
            try
            {
                bool b = RecvProtocolString("EtGetContacts", out var outV, "");
                if (b)
                {
                    var jsonV = JsonConvert.DeserializeObject<JsonContacts>(outV);
                    if (jsonV != null)
                    {
                        // A payload without a contacts array throws here; the catch logs it and
                        // the empty list is returned.
                        foreach (var buyer in jsonV.contacts)
                        {
                            l.Add(RemoveAliPreFexs(buyer));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "", TAG);
            }
            return l;
        }

        public string GetCurrentBuyer()
        {
            // Stays empty when the request fails or times out.
            string curr = "";
            var b = RecvProtocolString("EtGetJsHostOrWkHost", out var outV, "");
            if (b)
            {
                var jsonV = JsonConvert.DeserializeObject<JsonAcitveBuyer>(outV);
                // For example, a uid of "cntaobaoabc" gives "abc".
                curr = RemoveAliPreFexs(jsonV.uid);
            }
            return curr;
        }

        private QnSkdCommander(AiTalker.ChromeNs.ChromeOperator co)
        {
            _dict = new ConcurrentDictionary<string, string>();
            _waitingDict = new ConcurrentDictionary<string, bool>();

            _evGuidDict = new ConcurrentDictionary<string, string>();
            _errorInitial = "##ERROR##*";           //必须和Js脚本中保持一致
            _cntaobao = "cntaobao";

            ChromeSvc = co;
            // Handlers are attached before IsJsHost because that request's answer arrives only
            // through storage_ItemAdded; attaching them later would leave it to time out.
            ChromeSvc.Storage.EvItemAdd += storage_ItemAdded;
            ChromeSvc.Storage.EvItemUpdate += storage_ItemUpdated;
            // 如果已經登錄上了，不管什麼操作界面的，都開啟……
            if (IsJsHost())
            {
                // Each subscription waits for its own acknowledgement; the boolean results are not
                // checked, so a failed subscription does not stop construction.
                SubscribeEvent(JsCommanderEvConst.ContactClosed);
                SubscribeEvent(JsCommanderEvConst.ContactJoined);
                SubscribeEvent(JsCommanderEvConst.TradeFocus);
            }
            else
            {
                // Throwing here reaches Create, which logs it and returns null.
                throw new Exception($@"{ChromeSvc.Session.Title} 未登录千牛！");
            }

        }
        /// <summary>
        /// 接收订阅事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void storage_ItemUpdated(object sender, DomStorageHelper.ItemUpdateEventArgs e)
        {
            var key = e.Key;
            // Only event keys are handled on update; request answers must arrive as new items,
            // since an update to a waiting key is ignored.
            if (_evGuidDict.ContainsKey(key))
            {
                OnRecieveEvent(e.Key, e.Value);
            }
        }
        /// <summary>
        /// 接收订阅事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void storage_ItemAdded(object sender, DomStorageHelper.ItemAddEventArgs e)
        {
            //应用内部数据返回
            if (_waitingDict.ContainsKey(e.Key))
            {
                // Waiting request keys are checked first, so an answer key is never treated as an
                // event; any other added item is ignored unless it is a subscribed event key.
                _dict[e.Key] = e.Value;
                _waitingDict.xTryRemove(e.Key);
            }
            // 事件接受
            else if (_evGuidDict.ContainsKey(e.Key))
            {
                OnRecieveEvent(e.Key, e.Value);
            }
        }

        private void OnRecieveEvent(string key, string value)
        {
            try
            {
                // The storage handlers call this only for keys present in _evGuidDict; an event
                // name matching none of the branches below is ignored.
                var ev = _evGuidDict[key];
                if (ev == JsCommanderEvConst.ContactClosed)
                {
                    var jsonV = JsonConvert.DeserializeObject<JsonContact>(value);
                    var buyerId = RemoveAliPreFexs(jsonV.contact);
                    // RemoveAliPreFexs returns null only for a null contact, so this skips
                    // payloads without one.
                    if (buyerId != null)
                        EvBuyerClosed?.Invoke(this, new BuyerEventArgs { Buyer = buyerId });
                }
                else if (ev == JsCommanderEvConst.TradeFocus)
                {
                    var jsonV = JsonConvert.DeserializeObject<JsonTradeFocus>(value);
                    // A missing gids array throws here and is logged by the catch; an empty array
                    // or an empty user raises nothing.
                    if (jsonV.gids.Length > 0 && !string.IsNullOrEmpty(jsonV.user))
                    {
                        EvTradeFocusChanged?.Invoke(this, new TradeFocusEventArgs { Buyer = RemoveAliPreFexs(jsonV.user), Gid = jsonV.gids[0] });
                    }
                }
                else if (ev == JsCommanderEvConst.ContactJoined)
                {
                    var jsonV = JsonConvert.DeserializeObject<JsonContact>(value);
                    // Unlike the closed event, a null contact still raises this event, with a null
                    // Buyer.
                    EvSdkBuyerJoined?.Invoke(this, 
                        new BuyerEventArgs() { Buyer = RemoveAliPreFexs(jsonV.contact)});
                }
            }
            catch(Exception ex)
            {
                // Malformed JSON or a null payload is logged and dropped, so one bad event does
                // not stop later ones.
                ErenLib.Log.Exception(ex, "", TAG);
            }
        }

        /// <summary>
        /// 订阅事件
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        private bool SubscribeEvent(string ev)
        {
            bool success = false;
            try
            {
                var js = GenEvSubscribeJs(ev, out var tmpChrKey, out var eventChrKey);
                // The event key is registered before the script runs, so an event written right
                // after subscribing is already recognised.
                _evGuidDict[eventChrKey] = ev;
                // The temporary key carries only the acknowledgement; an empty error string from
                // WaitForValue means it arrived without the error prefix.
                _waitingDict[tmpChrKey] = true;
                if (success = ChromeSvc.ExecuteScript(js))
                {
                    var value = WaitForValue(tmpChrKey);
                    success = string.IsNullOrEmpty(value);
                }
                // On failure the event key is dropped, so later writes under it raise no events.
                if (!success) _evGuidDict.xTryRemove(eventChrKey);
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "", TAG);
            }
            return success;
        }
        /// <summary>
        /// 生成订阅事件
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="tmpSrcKey"></param>
        /// <param name="finalEvKey"></param>
        /// <returns></returns>
        private string GenEvSubscribeJs(string ev, out string tmpSrcKey, out string finalEvKey)
        {
            // Two separate GUIDs keep the acknowledgement and the event stream under distinct
            // storage keys, unique to each subscription.
            tmpSrcKey = Guid.NewGuid().ToString();
            finalEvKey = Guid.NewGuid().ToString();
            string js =
$@"EtSubscribeCefEvent(""{tmpSrcKey}"", ""{finalEvKey}"", ""{_errorInitial}"", ""{ev}"");";
            // Each "\n" becomes a space before the script is executed.
            js = js.Replace("\n", " ").Replace("\r\n", " ");            //脚本不能含有换行符
            return js;
        }
        //############################################
        /// <summary>
        /// 获得同当前客户端相关的交易gid
        /// </summary>
        /// <returns></returns>
        private bool TryGetEtTradeFocus(out JsonTradeFocus jsonV)
        {
            jsonV = null;
            bool b = RecvProtocolString("EtGetContactTrade", out var outV, "");
            if (b)
            {
                // Returns true even if the payload deserializes to null, which is why the caller
                // checks jsonV for null.
                jsonV = JsonConvert.DeserializeObject<JsonTradeFocus>(outV);
                return true;
            }
            else
                return false;
        }
        //############################################
        /// <summary>
        /// 在指定窗口输入框，插入纯文本块或者fml块
        /// </summary>
        /// <param name="plainTextBlock"></param>
        /// <param name="windowTitle"></param>
        /// <returns></returns>
        private bool InsertContents(string plainTextBlock, string windowTitle, bool isRichText)
        {
            // The flag is passed to the page as 1 or 0 rather than as a boolean.
            int isRtInt = isRichText ? 1 : 0;
            string js = $@"EtInsertContents({JsonConvert.ToString(windowTitle)}, {JsonConvert.ToString(plainTextBlock)}, {isRtInt});";
            // The built call text is sent as the param of an EtInsertContents request, so
            // GenMessageSendJs quotes it again as a single string argument.
            return SendRecvProtocol("EtInsertContents", js);
        }
        //############################################
        /// <summary>
        /// 生成发送消息的js命令
        /// </summary>
        /// <param name="jsFuncName"></param>
        /// <param name="varKey"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private string GenMessageSendJs(string jsFuncName, out string varKey, string param = "")
        {
            //网页端状态会被重置，保存在全局的这个就用不了了，谨记
            varKey = Guid.NewGuid().ToString();
            // For example, EtGetContacts with an empty param yields EtGetContacts("<guid>",
            // "<error prefix>", "" ); after the line break is turned into a space.
            string js =
$@"{jsFuncName}(""{varKey}"", ""{_errorInitial}""
    , {JsonConvert.ToString(param)} );";
            js = js.Replace("\n", " ").Replace("\r\n", " ");            //脚本不能含有换行符
            return js;
        }
        /// <summary>
        /// 接收协议字符串
        /// </summary>
        /// <param name="jsFuncName"></param>
        /// <param name="outValue"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool RecvProtocolString(string jsFuncName, out string outValue, string param = "")
        {
            
            outValue = "";
            var js = GenMessageSendJs(jsFuncName, out var key, param);
            // The key must be marked as waiting before the script runs; otherwise an answer added
            // quickly would be ignored by storage_ItemAdded and the wait would time out.
            _waitingDict[key] = true;
            bool success = false;
            // A script that fails to execute returns false without waiting, and outValue stays
            // empty.
            if (success = ChromeSvc.ExecuteScript(js))
            {
                var rtn = WaitForValue(key, out outValue);
                // Success means WaitForValue returned no error text, that is, neither a timeout
                // nor an error-prefixed answer.
                success = string.IsNullOrEmpty(rtn);
            }
            return success;
        }
        /// <summary>
        /// 发送协议字符串
        /// </summary>
        /// <param name="jsStr"></param>
        /// <returns></returns>
        private bool SendRecvProtocol(string jsStr, string param="")
        {
            // Callers get only the success flag; the answer text is discarded.
            var isb = RecvProtocolString(jsStr, out _, param);
            return isb;
        }

        //############################################
        /// <summary>
        /// 去掉阿里ID的开头
        /// </summary>
        /// <param name="aliId"></param>
        /// <returns></returns>
        private string RemoveAliPreFexs(string aliId)
        {
            string id = aliId;
            // The prefix is removed only at the start. For example, "cntaobaoabc" gives "abc",
            // while "abc" and null are returned unchanged.
            if (aliId != null && aliId.StartsWith(_cntaobao))
            {
                id = aliId.Substring(_cntaobao.Length);
            }
            return id;
        }

        //############################################
        /// <summary>
        /// 从网页端获取值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="result"></param>
        /// <param name="timeoutMs"></param>
        /// <returns></returns>
        private string WaitForValue(string key, out string result, int timeoutMs=1000)
        {
            result = "";
            string errorStr = "";
            var tmBegin = DateTime.Now;
            while (true)
            {
                // 获取到数据
                if (_dict.ContainsKey(key))
                {
                    // TryRemove takes the entry out, so each answer is read only once.
                    _dict.TryRemove(key, out result);
                    // An answer starting with the error prefix is logged and reported as error
                    // text, and result is cleared to empty.
                    if (result.StartsWith(_errorInitial))
                    {
                        errorStr = result;
                        ErenLib.Log.Error("执行Js出错：" + errorStr, "QnSkdCommander", TAG);
                        result = "";
                    }
                    break;
                }
                // 时间到了
                if (timeoutMs > 0 && tmBegin.xIsTimeElapseMoreThanMs(timeoutMs))
                {
                    // With the default 1000 ms timeout and 50 ms sleeps, about 20 checks run
                    // before this point. A timeoutMs of 0 or less disables this branch, and the
                    // loop then waits until the answer arrives.
                    errorStr = "超时";
                    break;
                }
                // The loop ends only when storage_ItemAdded writes the answer into _dict from the
                // storage event, or when the timeout passes.
                System.Threading.Thread.Sleep(50);
            }
            // An empty string means success; otherwise it holds the error-prefixed answer or "超时"
            // for a timeout.
            return errorStr;
        }
        /// <summary>
        /// 获得网页上运行的，最终值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string WaitForValue(string key)
        {
            // Used where only the error text matters, such as a subscription acknowledgement.
            return WaitForValue(key, out var _);
        }
    }
}
