/*
 * Holds the advanced fields of one downloaded trade. The constructor copies the receiver, memo,
 * messages and source from the API trade object, and indexes promotion descriptions by promotion
 * detail id so GetPromotion can read them back. EntityCreateTime records when the snapshot was
 * built. The cache manager compares against it to decide whether a cached copy is still fresh.
 */
using EaseTalk.TopApi.TradeNs;
using ErenLib.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
    /// <summary>
    /// 订单数据-进阶订单信息
    /// </summary>
    public class AdvanceTradeData
    {
        /// <summary>
        /// 实体生成时间
        /// </summary>
        public DateTime EntityCreateTime;
        public DateTime Modified;
        public TopReciever Reciever;
        public string BuyerMessage;
        public string InvoiceName;
        ConcurrentDictionary<long, string> PromotionDict;
        public string SellerMemo;
        public string TradeFrom;
        public long Tid;
        public AdvanceTradeData(Trade t)
        {
            // This is the freshness clock: the manager treats the object as stale once now minus
            // this time exceeds the caller's recentSec, and the manager can reset it to extend the
            // object's life.
            this.EntityCreateTime = BatTime.Now;
            this.PromotionDict = new ConcurrentDictionary<long, string>();
            this.Reciever = new TopReciever(t);
            this.Tid = t.Tid;
            this.Modified = Convert.ToDateTime(t.Modified);
            this.BuyerMessage = t.BuyerMessage;
            this.InvoiceName = t.InvoiceName;
            this.SellerMemo = t.SellerMemo;
            this.TradeFrom = t.TradeFrom;
            this.InitPromotionDict(t.PromotionDetails);
        }
        /// <summary>
        /// 获得orderOid对应的promotion备注
        /// </summary>
        /// <param name="orderOid"></param>
        /// <returns></returns>
        public string GetPromotion(long orderOid)
        {
            // Returns null when the id has no promotion, including when the trade carried no
            // promotion details at all.
            string s = null;
            if (this.PromotionDict.ContainsKey(orderOid))
            {
                s = this.PromotionDict[orderOid];
            }
            return s;
        }
        /// <summary>
        /// 初始化PromotionDict
        /// </summary>
        private void InitPromotionDict(List<PromotionDetail> details)
        {
            // On null or empty details, the empty dictionary made by the constructor stays in
            // place, so every lookup simply misses.
            if (details == null || details.Count == 0) return;
            this.PromotionDict = new ConcurrentDictionary<long, string>();
            foreach (PromotionDetail d in details.xSafeForEach())
            {
                // Indexer assignment means a repeated Id keeps the last description seen.
                this.PromotionDict[d.Id] = d.PromotionDesc;
            }
        }

        /// <summary>
        /// 是否聚划算
        /// </summary>
        public bool IsJuHuaShuan => this.TradeFrom != null && this.TradeFrom.Contains("JHS");
    }
}
