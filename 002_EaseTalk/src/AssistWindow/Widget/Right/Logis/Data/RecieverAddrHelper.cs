/*
 * Collects a buyer's distinct receiver addresses from that buyer's trades with a seller, and
 * remembers which address was last chosen. GetReciever loads the buyer's basic trades, then the
 * detailed trades for their ids, and builds one RecieverAddr per distinct full address. It then
 * moves the address whose area matches the cached selection to the front. SaveSelectAddr writes
 * that selection into a cache shared by all callers. Both methods build the key from the same
 * seller and buyer strings, so the seller value must be passed the same way in both calls for a
 * saved choice to be found.
 */
using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Collection;
using ErenLib.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.TopApi.Logis;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    /// <summary>
    /// Pairs the full address text with its three-level area and the area code looked up for it.
    /// </summary>
    class RecieverAddr
    {
		public string Addr;
		public long AreaId = -1;
		public Area3Level Area;
		private Area3Level recva;
		public RecieverAddr(TopReciever topReciever)
		{
			Addr = topReciever.GetFullAddress();
			Area = new Area3Level(topReciever.State, topReciever.City, topReciever.District);
			AreaId = AreaMgr.GetAreaCode(topReciever.State, topReciever.City, topReciever.District);
		}
        /// <summary>
        /// Built from an area alone, so Addr is just the area's own text rather than a street
        /// address.
        /// </summary>
        public RecieverAddr(Area3Level recva)
        {
            Addr = recva.ToString();
            Area = recva;
            AreaId = AreaMgr.GetAreaCode(recva);
        }
    }

    class RecieverAddrHelper
    {
        /// <summary>
        /// Shared by every caller and keyed by GetKey(seller, buyerMain).
        /// </summary>
        static Cache<string, RecieverAddr> _userSelectAddrCache = new Cache<string, RecieverAddr>(1000, 0, null);
        public static void SaveSelectAddr(string seller, string buyerMain, RecieverAddr addr)
        {
            // The saved address must have an Area, because GetReciever compares the cached entry
            // by Area.
            Util.Assert(addr != null && addr.Area != null, "" , "", "", 16);
            string key = GetKey(seller, buyerMain);
            _userSelectAddrCache[key] = addr;
        }

        public static List<RecieverAddr> GetReciever(string seller, string buyerMain, out List<BasicTradeData> blist, bool forceRefresh = false)
        {
            // Stays null when no detailed trades come back, so callers receive null rather than an
            // empty list.
            List<RecieverAddr> rlist = null; 
            string sellerMain = TbNickHelper.GetMainPart(seller);
            var tradelist = GetAdvanceTradeDataToGetReciever(sellerMain, seller, buyerMain,out blist, forceRefresh);
            if (tradelist.xCount() > 0)
            {
                Dictionary<string, RecieverAddr> mapping = new Dictionary<string, RecieverAddr>();
                foreach (var skpd in tradelist)
                {
                    RecieverAddr iReciever = new RecieverAddr(skpd.Reciever);
                    // Trades sharing the same full address collapse into one entry, and the later
                    // trade's object replaces the earlier one.
                    mapping[iReciever.Addr] = iReciever;
                }
                rlist = mapping.Values.ToList();
                var addr = GetLatestSelectAddr(seller,buyerMain);
                if (addr != null)
                {
                    // The match is by area, not by full text, so the first address in the same
                    // province, city and district as the saved one is promoted even if its street
                    // differs.
                    var addrTmp = rlist.FirstOrDefault(x => x.Area.IsEqual(addr.Area));
                    if (addrTmp != null)
                    {
                        rlist.Remove(addrTmp);
                        rlist.Insert(0, addrTmp);
                    }
                }
            }
            return rlist;
        }

        /// <summary>
        /// 获取高级订单信息
        /// </summary>
        /// <param name="seller"></param>
        /// <param name="buyerMain"></param>
        /// <param name="blist"></param>
        /// <param name="forceRefresh">强制刷新 订单数据</param>
        /// <returns></returns>
        private static List<AdvanceTradeData> GetAdvanceTradeDataToGetReciever(string sellerMain, string seller, string buyerMain ,out List<BasicTradeData> blist, bool forceRefresh)
        {
            blist = null;
            List<AdvanceTradeData> atlist = null; 
            // A forced refresh passes 1 as the day interval to both trade managers, and the normal
            // path passes -1.
            int buyerDayInterval = forceRefresh ? 1 : -1;
            BuyerBasicTradeData bbd = BasicTradeDataManager.BuyerDataGet(sellerMain, buyerMain, buyerDayInterval, false);
            if (bbd != null)
            {
                blist = bbd.AllTrades;
                List<long> tids = blist?.Select(x => x.Tid).ToList();
                if (tids.xCount() > 0)
                {
                    atlist = AdvanceTradeDataManager.GetAdvanceTradeDatas(sellerMain,seller,tids, buyerDayInterval, false);
                }
            }
            return atlist;
        }

        private static RecieverAddr GetLatestSelectAddr(string seller, string buyerMain)
        {
            string key = GetKey(seller, buyerMain);
            RecieverAddr addr = null;
            _userSelectAddrCache.TryGetValue(key, ref addr, null);
            return addr;
        }
        static string GetKey(string sellerMain,string buyerMain)
        {
            // The key puts the buyer first and the seller second; the parameter is named
            // sellerMain but both callers pass the seller string they were given.
            return buyerMain + "" + sellerMain;
        }
    }


}
