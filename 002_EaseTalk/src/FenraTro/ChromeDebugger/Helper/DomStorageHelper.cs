/*
 * Wraps a Chrome DevTools session's DOMStorage domain to read, remove and write localStorage
 * entries for each security origin, backed by an in-memory cache. The constructor turns on
 * DOMStorage events and subscribes to item-added and item-updated events. Those events feed the
 * cache and are raised again as .NET events. Reads fetch a full snapshot once per origin, merge in
 * anything events have already cached, and then serve later reads from the cache. Writes run a
 * JavaScript call and are confirmed by polling the cache until an event brings the expected value.
 * One lock object guards all cache access.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using MasterDevs.ChromeDevTools;
using MasterDevs.ChromeDevTools.Protocol.DOMStorage;
using ErenLib;
using ErenLib.Extensions;
using AiTalker.ChromeNs;

namespace EaseTalk.FenraTro.ChromeDebugger.Helper
{
    public class DomStorageHelper
    {
        public event EventHandler<ItemAddEventArgs> EvItemAdd;
        public event EventHandler<ItemUpdateEventArgs> EvItemUpdate;

        //正在等待写入localStorage的键
        readonly ConcurrentDictionary<string, bool> _waitingDict = new ConcurrentDictionary<string, bool>();

        ChromeSession _session;

        /// <summary>
        /// Cache of security origin to (key to value). CacheItem fills it from events and
        /// EnsureLoaded fills it from snapshots, and it is read or changed only while holding
        /// _lock.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, string>> _dict = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Origins whose full snapshot has been merged into _dict. TryGetValue checks it to decide
        /// whether a fetch is still needed.
        /// </summary>
        readonly HashSet<string> _loadedOrigins = new HashSet<string>();

        readonly object _lock = new object();

        /// <summary>
        /// Becomes true only when the enable command succeeds, so a failed attempt lets a later
        /// EnableListening call retry.
        /// </summary>
        bool _isEnabledDOMStorageListening = false;

        ChromeOperator _chromeOperator;

        //检测ChromeDebugger端口状态的设定..

        string _isAccessibleKey = Guid.NewGuid().ToString();

        //chromeOperator 当前登錄用戶使用的"浏览器".
        public DomStorageHelper(ChromeOperator chromeOperator)
        {
            this._chromeOperator = chromeOperator;
            _session = _chromeOperator.Session;
            // Sends DOMStorage.enable so Chrome starts delivering item events. Without them the
            // cache changes only through snapshots and RemoveItem, and WaitForValue would always
            // time out.
            this.EnableListening();

            _session.ChromeEvent<DomStorageItemAddedEvent>(this.OnItemAdded);
            _session.ChromeEvent<DomStorageItemUpdatedEvent>(this.OnItemUpdated);
        }


        public bool RemoveItem(string securityOrigin, string key)
        {
            var command = new RemoveDOMStorageItemCommand()
            {
                Key = key,
                StorageId = this.CreateStorageId(securityOrigin)
            };

            // The cache is changed only after Chrome accepts the removal. An origin not yet cached
            // is left alone, because its later snapshot will already lack the key.
            var ok = _chromeOperator.SendCommandSafe<RemoveDOMStorageItemCommand>(command);
            if (ok)
            {
                lock (_lock)
                {
                    Dictionary<string, string> items;
                    if (_dict.TryGetValue(securityOrigin, out items))
                        items.Remove(key);
                }
            }
            return ok;
        }


        public Dictionary<string, string> GetItems(string securityOrigin)
        {
            var ret = new Dictionary<string, string>();

            var command = new GetDOMStorageItemsCommand()
            {
                StorageId = this.CreateStorageId(securityOrigin)
            };

            MasterDevs.ChromeDevTools.ICommandResponse commandResult;
            // On failure the response is treated as an ErrorResponse and its message is thrown.
            // Callers such as TryGetValue get this exception and no cached data.
            if (_chromeOperator.SendCommandSafe<GetDOMStorageItemsCommand>(out commandResult, command))
            {
                var response = commandResult as CommandResponse<GetDOMStorageItemsCommandResponse>;
                var entriesList = response.Result.Entries;
                if (entriesList != null)
                {
                    foreach (var entries in entriesList)
                    {
                        // Each entry is expected to be a [key, value] pair. Any other length is
                        // logged and skipped.
                        if (entries.Length == 2)
                        {
                            // If a key repeats, the last pair wins.
                            ret[entries[0]] = entries[1];
                        }
                        else
                        {
                            Log.Info("[ChromeDbg.DomStorageHelper.GetItems]:entries.length!=2(" + entries.xToString());
                        }
                    }
                }
            }
            else
            {
                var errResponse = commandResult as ErrorResponse;
                throw new Exception(errResponse.Error.Message);
            }

            return ret;
        }


        //读取localStorage字段的值.
        //返回:是否存在该字段..
        public bool TryGetValue(string securityOrigin, string key, out string value)
        {
            value = "";
            // Only the first read of an origin fetches a full snapshot. Later reads use the cache,
            // which add and update events and RemoveItem change.
            bool mustWaitFlag;
            lock (_lock) mustWaitFlag = !_loadedOrigins.Contains(securityOrigin);
            if (mustWaitFlag)
            {
                // Any exception from GetItems passes through here to the caller, and the origin
                // stays unloaded so the next read tries again.
                this.EnsureLoaded(securityOrigin);
            }

            lock (_lock)
            {
                // EnsureLoaded has put this origin into _dict, and no code shown removes an
                // origin, so the indexer finds it.
                var values = _dict[securityOrigin];
                if (values.TryGetValue(key, out value))
                    return true;
                else
                    return false;
            }
        }


        //写入localStorage系统变量,等待相应的"变更事件".
        //返回:是否变更成功..
        public bool SetValueAndWait(string key, string value)
        {
            // Key and value are placed inside escaped quotes in the script text. Success is judged
            // only by the storage event that follows, not by the script's result.
            var newValue = string.Format("chrome.updateFakestorDbsGidOffer2store(\\\"{0}\\\",\\\"{1}\\\")", key, value);
            _chromeOperator.ExecuteJs(newValue);

            // Returns true only if some origin's cache shows this key with exactly this value
            // within 2000 ms.
            var error = this.WaitForValue(key, value, 2000);
            return string.IsNullOrEmpty(error);
        }

        
        /// <summary>
        /// Polls the cache every 50 ms and returns "" on a match or "Timeout" otherwise; a
        /// timeoutMs of zero or less waits without limit. Every origin is searched, so an equal
        /// value under the same key in any origin counts. For example, 2000 ms allows about 40
        /// polls.
        /// </summary>
        string WaitForValue(string key, string value, Int32 timeoutMs = 2000)
        {
            var ret = "";

            var startTime = DateTime.Now;
            while (true)
            {
                lock (_lock)
                {
                    foreach (var kvItem in _dict)
                    {
                        var items = kvItem.Value;
                        string retValue;
                        if (items.TryGetValue(key, out retValue))
                        {
                            if (retValue == value) return "";
                        }
                    }
                }

                // The timeout is checked after the scan, so a value that is already present is
                // still found on the last pass.
                if (timeoutMs > 0 && startTime.xIsTimeElapseMoreThanMs(timeoutMs))
                {
                    ret = "Timeout";
                    break;
                }

                System.Threading.Thread.Sleep(50);
            }

            return ret;

        }





        /// <summary>
        /// Called from the event handlers. Creates the origin's map when needed, and the newest
        /// event value replaces any older one.
        /// </summary>
        private void CacheItem(string securityOrigin, string key, string value)
        {
            // An origin first seen through an event gets a partial map here, and TryGetValue still
            // loads the snapshot for it once.
            lock (_lock)
            {
                if (!_dict.ContainsKey(securityOrigin))
                    _dict[securityOrigin] = new Dictionary<string, string>();

                _dict[securityOrigin][key] = value;
            }
        }

        private void EnsureLoaded(string securityOrigin)
        {
            // The fetch runs outside the lock so the command does not block the event handlers.
            // Two threads may both fetch, and the recheck keeps only the first result.
            lock (_lock) { if (_loadedOrigins.Contains(securityOrigin)) return; }

            var dic = this.GetItems(securityOrigin);
            lock (_lock)
            {
                if (_loadedOrigins.Contains(securityOrigin)) return;
                Dictionary<string, string> partial;
                // Entries cached from events are copied over the snapshot, so for a shared key the
                // event value replaces the snapshot value.
                if (_dict.TryGetValue(securityOrigin, out partial))
                    foreach (var kv in partial) dic[kv.Key] = kv.Value;
                _dict[securityOrigin] = dic;
                _loadedOrigins.Add(securityOrigin);
            }
        }

        private StorageId CreateStorageId(string securityOrigin)
        {
            var ret = new StorageId()
            {
                IsLocalStorage = true,
                SecurityOrigin = securityOrigin
            };

            return ret;
        }

        public bool IsAccessible
        {
            get
            {
                // A new GUID differs from the value already cached under this key, so only a fresh
                // event from the page can satisfy the wait. Each read therefore writes to the
                // browser and may block for up to 2000 ms.
                var newKey = Guid.NewGuid().ToString();
                var ret = this.SetValueAndWait(_isAccessibleKey, newKey);
                return ret;
            }
        }

        private bool EnableListening()
        {
            if (!_isEnabledDOMStorageListening)
            {
                _isEnabledDOMStorageListening = _chromeOperator.SendCommandSafe<EnableCommand>(default(EnableCommand));
            }

            return _isEnabledDOMStorageListening;
        }


        private void OnItemAdded(DomStorageItemAddedEvent evtMsg)
        {
            // The cache is updated before subscribers are told, so a handler that calls
            // TryGetValue already sees the new value.
            this.CacheItem(evtMsg.StorageId.SecurityOrigin, evtMsg.Key, evtMsg.NewValue);
            EvItemAdd?.Invoke(this, new ItemAddEventArgs() { Catalog = evtMsg.StorageId.SecurityOrigin, Key = evtMsg.Key, Value = evtMsg.NewValue });
        }


        private void OnItemUpdated(DomStorageItemUpdatedEvent evtMsg)
        {
            this.CacheItem(evtMsg.StorageId.SecurityOrigin, evtMsg.Key, evtMsg.NewValue);
            // Catalog carries the security origin. OldValue comes from the event and not from the
            // cache.
            EvItemUpdate?.Invoke(this, new ItemUpdateEventArgs() { Catalog = evtMsg.StorageId.SecurityOrigin, Key = evtMsg.Key, Value = evtMsg.NewValue, OldValue = evtMsg.OldValue });
        }


        /// <summary>
        /// Catalog holds the security origin the entry belongs to.
        /// </summary>
        public class ItemAddEventArgs : EventArgs
        {
            public string Catalog;
            public string Key;
            public string Value;
        }

        public class ItemUpdateEventArgs : EventArgs
        {
            public string Catalog;
            public string Key;
            public string Value;
            public string OldValue;
        }

      
    }

    public class TradeFocusEventArgs : EventArgs
    {
        public string Gid;
        public string Buyer;
    
    }
    public class BuyerChangedEventArgs : EventArgs
    {
        public string Buyer;
        public string OldBuyer;
    }
    public class BuyerEventArgs : EventArgs
    {
        public string Buyer;
    }

    class JsCommanderEvConst
    {
        public static readonly string ActiveContactChanged = "onActiveContactChanged";
        public static readonly string ContactClosed = "onContactClosed";
        public static readonly string TradeFocus = "onTradeFocus";
        public static readonly string ContactJoined = "onContactJoined";
        public static readonly string TradeInfo = "onTradeInfo";
        public static readonly string RefundInfo = "onRefundInfo";
        public static readonly string ItemInfo = "onItemInfo";
    }


}
