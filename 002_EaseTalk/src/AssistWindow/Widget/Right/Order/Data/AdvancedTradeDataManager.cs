/*
 * Keeps a process-wide cache of AdvanceTradeData keyed by trade id, filled by downloading full
 * trade info through TradeFullinfoGet. Callers ask for one or many tids with an optional freshness
 * window. BasicCheck serves cached entries that are young enough, and everything else is
 * downloaded, added to the cache and announced through the static OnNewData event. Other code
 * keeps the cache in step by dropping entries, patching the memo in place, or renewing an entry's
 * age when its basic data shows no modification. A separate map remembers goods pictures per
 * NumIid to fill orders that arrive without one.
 */
using ErenLib.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.TopApi.TradeNs;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
    internal class NewDataEventArgs : EventArgs
    {
        public AdvanceTradeData Data;
    }

    internal class AdvanceTradeDataManager
    {
        /// <summary>
        /// This is the static delegate behind OnNewData, so subscribers stay attached for the life
        /// of the process unless they unsubscribe.
        /// </summary>
        private static EventHandler<NewDataEventArgs> EvNewData;
        
        public static event EventHandler<NewDataEventArgs> OnNewData
        {
            add { EvNewData += value; }
            remove { EvNewData -= value; }
        }
        private static void CallNewData(AdvanceTradeData d)
        {
            // Raised synchronously on the thread that added the entry, with a null sender, once
            // for each downloaded trade.
            EvNewData?.Invoke(null, new NewDataEventArgs() { Data = d } );
        }
        
        /// <summary>
        /// 缓存
        /// </summary>
        private static ConcurrentDictionary<long, AdvanceTradeData> _cache;

        public AdvanceTradeDataManager()
        {
            
        }
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static AdvanceTradeDataManager()
        {
            _cache = new ConcurrentDictionary<long, AdvanceTradeData>();
        }
        /// <summary>
        /// 获得一个订单的进阶信息，如果缓存中没有或已过期，则从网上下载
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="recentSec">最近的 x秒以内的，传入-1，就是完全不过期</param>
        /// <returns></returns>
        public static AdvanceTradeData GetAdvanceTradeData(string ss, string sellerMain, long tid, int recentSec = -1)
        {
            // Null means the entry is missing or stale, so a stale entry is replaced by a fresh
            // download rather than returned.
            AdvanceTradeData added = BasicCheck(tid, recentSec);
            if (added == null)
            {
                // The result is null when the download yields no trades.
                added = DownTrades(ss, sellerMain, new List<long>() { tid })?.FirstOrDefault(); 
            }
            return added;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tids"></param>
        /// <param name="recentSec">最近的 x秒以内的，传入-1，就是完全不过期</param>
        /// <returns></returns>
        public static List<AdvanceTradeData> GetAdvanceTradeDatas(string ss, string sellerMain, List<long> tids, int recentSec = -1, bool brandNew=false)
        {
            List<AdvanceTradeData> ret = new List<AdvanceTradeData>();
            List<long> needDown = null;
            // brandNew skips the cache lookup entirely and downloads every tid, though the results
            // are still written back into the cache.
            if (brandNew)
            {
                needDown =tids;
            }
            else
            {
                ret = BasicCheck(tids, recentSec, out needDown);
            }
            if (needDown.xCount() > 0)
            {
                List<AdvanceTradeData> added = DownTrades(ss, sellerMain, needDown);

                // Results come back with cached hits first, in tids order, followed by downloaded
                // trades in the order the API returned them; tids the API did not return are
                // simply absent.
                ret.AddRange(added);
            }
            return ret;
        }
        /// <summary>
        /// 当basic更新之后，如果修改时间未变，则刷新缓存的生成时间
        /// </summary>
        /// <param name="d"></param>
        internal static void ClearIfBasicChanged(BasicTradeData d)
        {
            AdvanceTradeData exist = BasicCheck(d.Tid);
            // A matching Modified time means the advanced data is still current, so only its age
            // is renewed; otherwise the entry is left untouched and ages normally.
            if (exist != null && exist.Modified == d.ModifiedTime)
            {
                exist.EntityCreateTime = BatTime.Now;
            }
        }
        /// <summary>
        /// 更新订单备注信息
        /// </summary>
        /// <param name="orderOid"></param>
        /// <param name="sellerMemo"></param>
        internal static void UpdateSellerMemo(long orderOid, string sellerMemo)
        {
            // The value is looked up as a cache key; when no entry exists, the memo is not stored
            // anywhere.
            AdvanceTradeData exist = BasicCheck(orderOid);
            if (exist != null)
            {
                exist.SellerMemo = sellerMemo;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sellerMain">卖家账号</param>
        /// <param name="tids">一定len<40</param>
        /// <returns></returns>
        private static List<AdvanceTradeData> DownTrades(string ss, string sellerMain, List<long> tids)
        {
            List<AdvanceTradeData> ret = new List<AdvanceTradeData>();
            List<Top.Api.Domain.Trade> trades = TradeFullinfoGet.Down(ss, sellerMain, tids);
            if (trades.xCount() > 0)
            {
                // Buyer status on the basic data side is refreshed from the same trades before the
                // advanced entries are built and announced.
                BasicTradeDataManager.RefreshBuyerStatus(ss, trades);
                foreach (Top.Api.Domain.Trade t in trades)
                {
                    AdvanceTradeData d = new AdvanceTradeData(t);
                    ret.Add(d);
                    AddToCache(d);
                }
            }
            return ret;
        }
        private static void AddToCache(AdvanceTradeData d)
        {
            // Overwrites any existing entry for the tid, so the newest download wins.
            _cache[d.Tid] = d;
            CallNewData(d);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tid"></param>
        /// <returns></returns>
        private static AdvanceTradeData DownTrades(string ss, string sellerMain, long tid)
        {
            // This is a single-trade variant of the download above: only the first returned trade
            // is used, cached and announced.
            AdvanceTradeData ret = null;
            List<Top.Api.Domain.Trade> trades = TradeFullinfoGet.Down(ss, sellerMain, new List<long>() { tid });
            Top.Api.Domain.Trade t = trades?.FirstOrDefault();
            if(t!= null)
            {
                BasicTradeDataManager.RefreshBuyerStatus(ss, new List<Top.Api.Domain.Trade>() {t});
                ret = new AdvanceTradeData(t);
                AddToCache(ret);
            }
            return ret;
        }
        internal static AdvanceTradeData GetExist(long tid)
        {
            return _cache.xTryGetValue(tid);
        }

        /// <summary>
        /// 判断缓存中的tid是否存在并且有效
        /// </summary>
        /// <param name="tid">如果 recentSec等于-1，则不会考虑过期的情况</param>
        /// <returns></returns>
        private static AdvanceTradeData BasicCheck(long tid, int recentSec = -1)
        {
            AdvanceTradeData ret = _cache.xTryGetValue(tid);
            // Example: with recentSec 60 and an entry built 90 seconds ago, 90 > 60, so the result
            // is null. With recentSec -1, any cached entry is returned however old it is.
            if (ret != null && recentSec >= 0 && (BatTime.Now - ret.EntityCreateTime).TotalSeconds > recentSec) ret = null;
            return ret;
        }
        /// <summary>
        /// 判断缓存中的tid是否都存在且是否都有效
        /// </summary>
        /// <param name="tids"></param>
        /// <param name="recentSec"></param>
        /// <param name="needDown">缓存中没有的和无效的</param>
        /// <returns></returns>
        private static List<AdvanceTradeData> BasicCheck(List<long> tids, int recentSec, out List<long> needDown)
        {
            needDown = new List<long>();
            List<AdvanceTradeData> ret = new List<AdvanceTradeData>();
            foreach (long t in tids)
            {
                AdvanceTradeData e = _cache.xTryGetValue(t);
                // A missing entry, or one older than recentSec seconds, goes to needDown; with
                // recentSec 0, nearly every cached entry is downloaded again.
                if (e == null || recentSec >= 0 && (BatTime.Now - e.EntityCreateTime).TotalSeconds > recentSec)
                {
                    needDown.Add(t);
                    continue;
                }
                ret.Add(e);
            }
            return ret;
        }

        /// <summary>
        /// 将过期的数据删除
        /// </summary>
        /// <param name="tidsDirty"></param>
        internal static void RemoveDirty(HashSet<long> tidsDirty)
        {
            // Null or empty sets are ignored.
            if (!tidsDirty.xIsNullOrEmpty())
            {
                foreach (long dirtyTid in tidsDirty)
                {
                    _cache.xTryRemove(dirtyTid);
                }
            }
        }
        /// <summary>
        /// Goods picture per NumIid, learned from every order that came with one.
        /// </summary>
        private static ConcurrentDictionary<long, string> _picUrls = new ConcurrentDictionary<long, string>();

        /// <summary>
        /// 补图片: an order that came without a picture gets the one last seen for the same goods;
        /// an order that came with one records it for the others.
        /// </summary>
        internal static void SetImagesDataSource(BasicTradeData d)
        {
            foreach (var o in d.Orders.xSafeForEach())
            {
                if (!string.IsNullOrEmpty(o.PicUrl))
                {
                    // The last non-empty URL seen for a NumIid wins.
                    _picUrls[o.NumIid] = o.PicUrl;
                }
                else
                {
                    // An empty string, not null, is stored on the order when no picture was ever
                    // seen for its goods.
                    o.PicUrl = _picUrls.xTryGetValue(o.NumIid) ?? "";
                }
            }
        }
        /// <summary>
        /// 去掉改价之后的脏数据
        /// </summary>
        /// <param name="tid"></param>
        internal static void RemoveWhenUpdateMemoOK(long tid)
        {
            // The next request for this tid finds no entry and downloads it again.
            _cache.xTryRemove(tid);
        }
    }
}
