/*
 * Combines one trade's basic data, optional advanced data, buyer ratings and goods info into a
 * single read-only view. The constructor asserts that the parts belong to the same trade and
 * indexes ratings by order id, and lookups return null for unknown keys. Weight sums per-goods
 * weights from GoodsWeightManager over non-refunded orders, and WeightDesc formats that total for
 * display.
 */
using EaseTalk.TopApi.TradeNs;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Top.Api.Domain;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
    /// <summary>
    /// 订单完整数据（由BasicTradeData、AdvanceTradeData、评价数据及商品信息组成）
    /// </summary>
    public class FullTradeData
    {
        /// <summary>
        /// 卖家昵称
        /// </summary>
        public readonly string SellerMain;
        /// <summary>
        /// 买家昵称
        /// </summary>
        public readonly string BuyerMain;
        public readonly long Tid;
        public readonly Data.BasicTradeData BscData;
        public readonly Data.AdvanceTradeData AdvData;
        private readonly Dictionary<long, GoodsInfo> _goodsInfoDict;
        /// <summary>
        /// Keyed by order Oid and built in the constructor from the rates list.
        /// </summary>
        private readonly Dictionary<long, TradeRate> _rates;
        public TradeRate xGetTradeRate(long orderOid)
        {
            return _rates.xTryGetValue(orderOid);
        }

        public GoodsInfo GetGoodsInfo(long numIid)
        {
            return _goodsInfoDict.xTryGetValue(numIid);
        }

        /// <summary>
        /// 订单完整数据 构造函数
        /// </summary>
        /// <param name="sellerMain">卖家昵称</param>
        /// <param name="buyerMain">买家昵称</param>
        /// <param name="bscData">基本数据</param>
        /// <param name="advDate">进阶数据</param>
        /// <param name="rates">评价数据</param>
        /// <param name="goodsInfo">订单对应商品信息</param>
        public FullTradeData(string sellerMain, string buyerMain, 
            Data.BasicTradeData bscData, Data.AdvanceTradeData advDate,
            List<TradeRate> rates, Dictionary<long, GoodsInfo> goodsInfo)
        {
            SellerMain = sellerMain;
            BuyerMain = buyerMain;
            Tid = bscData.Tid;
            // Advanced data is optional; only when it is present must it carry the same tid.
            if (advDate != null)
            {
                Util.Assert(bscData.Tid == advDate.Tid, "");
            }
            if (!rates.xIsNullOrEmpty())
            {
                // Only the first rating's tid is checked against the trade.
                Util.Assert(bscData.Tid == rates[0].Tid, "");
            }
            BscData = bscData;
            AdvData = advDate;
            _rates = new Dictionary<long, TradeRate>();
            foreach (TradeRate r in rates.xSafeForEach())
            {
                // A repeated Oid keeps the last rating.
                _rates[r.Oid] = r;
            }
            // The dictionary is held by reference, not copied, so later changes to the caller's
            // dictionary show through GetGoodsInfo.
            _goodsInfoDict = goodsInfo;
        }
        /// <summary>
        /// 订单订货的总重量，因为有一些货品没有重量信息，因此如果无法计算出重量，返回-1
        /// </summary>
        public double Weight
        {
            get
            {
                double weight = 0;
                foreach (var o in this.BscData.Orders)
                {
                    // Refunded orders add nothing to the total.
                    if(o.IsRefunded()) continue;

                    var goods = this.GetGoodsInfo(o.NumIid);
                    // Orders whose goods info is missing are skipped and do not make the result
                    // unknown.
                    if (goods != null)
                    {
                        double wKg = GoodsWeightManager.GetWeightKg(SellerMain, goods?.BasicInfo?.NumIid ?? 0);
                        if (goods != null &&  wKg >= 0)
                        {
                            // Example: 2 units at 0.5 kg plus 1 unit at 0.3 kg gives 1.3.
                            weight += wKg * o.Num;
                        }
                        else
                        {
                            // One goods item without a usable weight makes the whole total
                            // unknown, discarding what was summed so far.
                            weight = -1;
                            break;
                        }
                    }
                }
                return weight;
            }
        }
        /// <summary>
        /// 以克或者千克描述的重量
        /// </summary>
        public string WeightDesc
        {
            get
            {
                string r = "未知";
                double w = this.Weight;
                // Example: 1.3 gives "1.3千克", 0.25 gives "250克" (the gram value is truncated, not
                // rounded), and -1 stays "未知".
                if (w >= 1) r = w.ToString("0.0")+"千克";
                else if (w >= 0) r = (int)(w * 1000) + "克";
                return r;
            }
        }
    }
}
