/*
 * Keeps a process-wide, in-memory cache of each buyer's basic trade list, keyed first by seller
 * main nick and then by buyer main nick. Callers read through BuyerDataTryGet, BuyerDataGet or
 * DataLoadAsync, which fall back to DownData when an entry is missing or older than the given
 * timeout. DownData fetches from TradesSoldGet, wraps each trade, fills its images and stores the
 * result. Later calls patch cached trades in place (RefreshBuyerStatus, SetFlag) or drop a buyer's
 * entry (TryRemove).
 */
using EaseTalkClientServerShare;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ErenLib.Extensions;
using Top.Api.Domain;
using EaseTalk.TopApi.TradeNs;
using System.Threading.Tasks;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
	internal class BasicTradeDataManager
	{
        /// <summary>
        /// Static and shared by every caller; entries are replaced or removed but never expire by
        /// themselves, since stale ones are only skipped on read.
        /// </summary>
        private static ConcurrentDictionary<string, ConcurrentDictionary<string, BuyerBasicTradeData>> _cache = new ConcurrentDictionary<string, ConcurrentDictionary<string, BuyerBasicTradeData>>();

        /// <summary>
        /// 异步等待交易数据载入后继续
        /// </summary>
        /// <param name="sellerMainNick"></param>
        /// <param name="buyerMainNick"></param>
        /// <param name="callback">回调</param>
        /// <param name="waitingTipGrid">载入中提示用的控件（载入前Visible，载入后Collapsed）</param>
        /// <param name="timeoutSecond">超时检查，比这个时间久的数据会重新获取</param>
        public static async void DataLoadAsync(string sellerMainNick, string buyerMainNick, Action<BuyerBasicTradeData> callback, Grid waitingTipGrid = null, int timeoutSecond = -1)
        {
            // Both nicks must be main nicks, because the cache is keyed by them.
            TbNickHelper.AssertMainNick(sellerMainNick);
            TbNickHelper.AssertMainNick(buyerMainNick);

            // Passing the caller's timeout means 0 forces a download, a negative value accepts any
            // cached entry, and a positive one rejects entries older than that many seconds.
            BuyerBasicTradeData data = BuyerDataTryGet(sellerMainNick, buyerMainNick, timeoutSecond); //尝试从缓存中读取数据

            // 读取数据
            if (data == null) //需要下载
            {
                // The visibility changes sit either side of the await; when the method is called
                // from the UI thread, the continuation resumes there, so the grid is hidden on
                // that thread.
                if (waitingTipGrid != null) waitingTipGrid.Visibility = Visibility.Visible;
                // The download runs on its own long-running task so the calling thread is not
                // blocked while the API is queried.
                data = await Task.Factory.StartNew(() => BasicTradeDataManager.DownData(sellerMainNick, buyerMainNick), TaskCreationOptions.LongRunning);
                if (waitingTipGrid != null) waitingTipGrid.Visibility = Visibility.Collapsed;
            }
            
            // 回调
            callback(data);
        }
        
        /// <summary>
        /// Overwrites any existing entry for the buyer. If two threads race, the losing TryAdd
        /// simply fails, and the indexer on the next line still reads the dictionary that won.
        /// </summary>
        private static void AddDataToCache(string sellerMainNick, string buyerMainNick, BuyerBasicTradeData data)
        {
            if (!_cache.ContainsKey(sellerMainNick)) _cache.TryAdd(sellerMainNick, new ConcurrentDictionary<string, BuyerBasicTradeData>());
            var buyerDic = _cache[sellerMainNick];
            buyerDic[buyerMainNick] = data;
        }

        /// <summary>
        /// 将新抓下来的数据来更新缓存中的买家数据。
        /// </summary>
        /// <param name="sellerNick">卖家昵称</param>
        /// <param name="tradesFromApi">新获取的交易信息</param>
        internal static void RefreshBuyerStatus(string sellerNick, List<Trade> tradesFromApi)
        {
            // Only trades already cached are updated; trades or buyers not yet in the cache are
            // ignored rather than added.
            if (tradesFromApi.xIsNullOrEmpty()) return;

            var buyerData = _cache.xTryGetValue(sellerNick, null);
            if (buyerData != null)
            {
                foreach (var trade in tradesFromApi)
                {
                    // Each trade's buyer nick is asserted to be a main nick, matching how buyer
                    // entries are keyed.
                    var nick = trade.BuyerNick;
                    TbNickHelper.AssertMainNick(nick);
                    var v = buyerData.xTryGetValue(nick, null);
                    if (v != null)
                    {
                        // Updates the cached object in place, so anyone holding this
                        // BuyerBasicTradeData sees the new status.
                        v.RefreshTrade(trade);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns null and caches nothing when the API returns null. An empty trade list still
        /// yields a cached entry with no trades, whose DownTime is then its creation time.
        /// </summary>
        private static BuyerBasicTradeData DownData(string sellerMainNick, string buyerMainNick)
        {
            BuyerBasicTradeData data = null;
            var trades = TradesSoldGet.DownBasicData(sellerMainNick, buyerMainNick);
            if (trades != null)
            {
                var tradesData = new List<BasicTradeData>();
                foreach (var trade in trades.xSafeForEach())
                {
                    BasicTradeData b = new BasicTradeData(trade);
                    tradesData.Add(b);
                    // Each wrapped trade gets its image data set before the buyer data is built.
                    AdvanceTradeDataManager.SetImagesDataSource(b); //补图片
                }

                data = new BuyerBasicTradeData(buyerMainNick, tradesData);
            }

            if (data != null) AddDataToCache(sellerMainNick, buyerMainNick, data);

            return data;
        }

        public static BuyerBasicTradeData BuyerDataTryGet(string sellerMainNick, string buyerMainNick)
        {
            // A timeout of -1 disables the age check, so any cached entry is returned.
            return BuyerDataTryGet(sellerMainNick, buyerMainNick, -1);
        }

        /// <summary>
        /// With forceDown set, or with an empty nick, the cache is skipped and DownData is called
        /// directly, which also refreshes the cache on success.
        /// </summary>
        internal static BuyerBasicTradeData BuyerDataGet(string sellerMainNick, string buyerMainNick, int timeoutSecond = -1, bool forceDown = false)
        {
            BuyerBasicTradeData data = null;

            if (!forceDown && !String.IsNullOrEmpty(sellerMainNick) && !String.IsNullOrEmpty(buyerMainNick))
            {
                data = BuyerDataTryGet(sellerMainNick, buyerMainNick, timeoutSecond);
            }

            if (data == null)
            {
                data = DownData(sellerMainNick, buyerMainNick);
            }

            return data;
        }

        /// <summary>
        /// Changes only rows already in the cache and never downloads. Every row with the matching
        /// tid gets the flag.
        /// </summary>
        internal static void SetFlag(string sellerMainNick, string buyerMainNick, long tid, int flag)
        {
            var data = BuyerDataTryGet(sellerMainNick, buyerMainNick);
            if (data != null && data.AllTrades != null)
            {
                foreach (var row in data.AllTrades)
                {
                    if (row.Tid == tid)
                    {
                        row.SellerFlag = flag;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns null for timeout 0, for empty nicks or on a cache miss. For example, with
        /// timeoutSecond 300 and a DownTime ten minutes ago, the age of 600 s exceeds 300, so null
        /// is returned. The stale entry itself stays in the cache.
        /// </summary>
        private static BuyerBasicTradeData BuyerDataTryGet(string sellerNick, string buyerNick, int timeoutSecond)
        {
            // 如果timeout等于0，需要重新获取；小于0则不检查超时。
            BuyerBasicTradeData data = null;

            if (!(timeoutSecond == 0) && !String.IsNullOrEmpty(sellerNick) && !String.IsNullOrEmpty(buyerNick))
            {
                var buyerDic = _cache.xTryGetValue(sellerNick, null);
                if (buyerDic != null)
                {
                    data = buyerDic.xTryGetValue(buyerNick, null);
                    
                    if (data != null &&  timeoutSecond > 0 && (BatTime.Now - data.DownTime).TotalSeconds > timeoutSecond)
                    {
                        data = null;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// 尝试清除缓存，返回缓存中此买家的交易tid的列表
        /// </summary>
        /// <param name="sellerMainNick"></param>
        /// <param name="buyerMainNick"></param>
        internal static HashSet<long> TryRemove(string sellerMainNick, string buyerMainNick)
        {
            HashSet<long> tids = null;
            var buyerDic = _cache.xTryGetValue(sellerMainNick, null);

            if (buyerDic != null)
            {
                BuyerBasicTradeData data;
                buyerDic.TryRemove(buyerMainNick, out data);

                if (data != null && !data.AllTrades.xIsNullOrEmpty())
                {
                    tids = HashSetEx.Create(data.AllTrades.Select(x => x.Tid));
                }
            }

            return tids;
        }
    }

    /// <summary>
    /// 买家的基本交易数据
    /// </summary>
	internal class BuyerBasicTradeData
    {
        /// <summary>
        /// Holds the buyer's trades as returned by one download. The constructor never leaves
        /// AllTrades null.
        /// </summary>
        public readonly string BuyerMainNick;
        public readonly List<BasicTradeData> AllTrades;
        /// <summary>
        /// Serves as DownTime only when there are no trades.
        /// </summary>
        private DateTime _createTime = BatTime.Now;

        /// <summary>
        /// 从DataManager里取出此数据时的时间。用于判断超时
        /// </summary>
        public DateTime DownTime
        {
            // The earliest DownTime among the trades governs staleness, so one old trade makes the
            // whole buyer entry expire.
            get
            {
                if (AllTrades.xIsNullOrEmpty()) 
                {
                    return _createTime;
                }
                else
                {
                    return AllTrades.Min(x => x.DownTime);
                }
            }
        }

        internal long? GetLastTradeTid(bool ignoreClose = true)
        {
            return GetLastTrade(ignoreClose)?.Tid;
        }

        /// <summary>
        /// Each status property filters AllTrades again on every access and returns a new list.
        /// </summary>
        public List<BasicTradeData> UnPayTrades
        {
            get
            {
                return AllTrades.Where(x => x.StatusEnum == TradeStatus.WaitBuyerPay).ToList();
            }
        }
        public List<BasicTradeData> UnSendTrades
        {
            get
            {
                return AllTrades.Where(x => x.StatusEnum == TradeStatus.WaitSellerSendGoods).ToList();
            }
        }
        public List<BasicTradeData> UnReceiveTrades
        {
            get
            {
                return AllTrades.Where(x => x.StatusEnum == TradeStatus.WaitBuyerConfirmGoods).ToList();
            }
        }
        /// <summary>
        /// Everything outside the three pending states, so finished, signed and closed trades all
        /// land here.
        /// </summary>
        public List<BasicTradeData> OtherTrades
        {
            get
            {
                return AllTrades.Where(x => x.StatusEnum != TradeStatus.WaitSellerSendGoods && x.StatusEnum != TradeStatus.WaitBuyerPay && x.StatusEnum != TradeStatus.WaitBuyerConfirmGoods).ToList();
            }
        }
        public List<BasicTradeData> FinishedTrades
        {
            get
            {
                return AllTrades.Where(x => x.StatusEnum == TradeStatus.TradeFinished).ToList();
            }
        }

        public BuyerBasicTradeData(string buyerMainNick, List<BasicTradeData> allTrades)
        {
            this.BuyerMainNick = buyerMainNick;
            this.AllTrades = allTrades ?? new List<BasicTradeData>();
        }

        /// <summary>
        /// 刷新此买家的某笔交易的状态
        /// </summary>
        /// <param name="trade"></param>
        internal void RefreshTrade(Trade trade)
        {
            for (int i = 0; i < AllTrades.Count; i++)
            {
                var a = AllTrades[i];
                if (a.Tid == trade.Tid)
                {
                    AllTrades[i].Update(trade);
                    return;
                }
            }
        }

        /// <summary>
        /// 返回卖家此时需要处理的最主要的交易列表
        /// </summary>
        internal List<BasicTradeData> GetPrimaryTrades()
        {
            // Stays null when AllTrades is empty. Pending groups take priority over completed
            // ones; for example, a buyer with one unpaid and one unsent trade gets only the unsent
            // list.
            List<BasicTradeData> res = null;
            //1、有未发货交易？
            //2、有未付款交易？
            //3、有未收货交易？
            //4、返回其他交易中第一笔已签收或交易成功的交易，没有则返回第一笔
            if (UnSendTrades.xCount() > 0)
            {
                res = UnSendTrades;
            }
            else if (UnPayTrades.xCount() > 0)
            {
                res = UnPayTrades;
            }
            else if (UnReceiveTrades.xCount() > 0)
            {
                res = UnReceiveTrades;
            }
            else if (OtherTrades.xCount() > 0)
            {
                // Prefers a signed or finished trade from the other group, falling back to its
                // first trade.
                var first = OtherTrades.FirstOrDefault(x => x.StatusEnum == TradeStatus.TradeBuyerSigned || x.StatusEnum == TradeStatus.TradeFinished);
                if (first == null) first = OtherTrades.First();
                res = new List<BasicTradeData> { first };
            }

            return res;
        }
        
        /// <summary>
        /// 返回买家此次会话交易列表中最后一笔交易
        /// </summary>
        /// <param name="ignoreClose">忽略关闭的交易（被买家取消的叫关闭）</param>
        /// <returns></returns>
        public BasicTradeData GetLastTrade(bool ignoreClose = true)
        {
            BasicTradeData res = null;
            DateTime max = DateTime.MinValue;
            foreach (var trade in AllTrades)
            {
                // The comparison is strict, so among trades with equal CreateTime the first one in
                // list order wins. With ignoreClose false, closed trades can also be chosen.
                if ((!ignoreClose || !trade.IsClose) && trade.CreateTime > max)
                {
                    max = trade.CreateTime;
                    res = trade;
                }
            }
            return res;
        }

        /// <summary>
        /// 返回和买家的本次符合条件的会话交易列表中最后一笔交易方向差一天内的交易Tid
        /// </summary>
        /// <param name="ignoreClose">忽略关闭的交易（被买家取消的叫关闭）</param>
        /// <returns></returns>
        internal HashSet<long> GetOneDayTrades(bool ignoreClose = true)
        {
            HashSet<long> res = new HashSet<long>();
            var lastTrade = GetLastTrade(ignoreClose);
            if (lastTrade != null)
            {
                // The anchor is the newest qualifying trade, so every difference below is zero or
                // positive.
                var max = lastTrade.CreateTime;
                var temp = AllTrades
                    .Where(x => (!ignoreClose || !x.IsClose) && (max - x.CreateTime).TotalDays < 1)
                    .Select(x => x.Tid);
                res.xAddRange(temp);
            }

            return res;
        }
    }

    /// <summary>
    /// Event data that carries only the tid of the trade concerned.
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
        public long Tid;
    }
}
