using System.Collections.Generic;
using System.Linq;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
    /// <summary>
    /// 合并重量: the total weight of a buyer's trades shipped together.
    /// </summary>
    internal static class MultiTradeWeightCaculator
    {
        /// <summary>
        /// The weight of the trades with the tids: each line item's goods weight
        /// (GoodsWeightManager) times its count, refunded items left out, as GoodsWeightManager
        /// shows a weight. Goods without a known weight add nothing; with listUnknownGoods their
        /// titles follow the total.
        /// </summary>
        public static string CalcMergedWeight(BuyerBasicTradeData data, HashSet<long> tids, string sellerMain, bool listUnknownGoods)
        {
            double kg = 0;
            var unknown = new List<string>();
            foreach (var trade in data.AllTrades.Where(t => tids.Contains(t.Tid)))
            {
                foreach (var o in trade.Orders)
                {
                    if (o.IsRefunded()) continue;
                    double w = GoodsWeightManager.GetWeightKg(sellerMain, o.NumIid);
                    if (w > 0) kg += w * o.Num;
                    else unknown.Add(o.Title);
                }
            }
            string desc = $"{tids.Count}笔订单，总重量：" + GoodsWeightManager.GetWeightKgStringD(kg) + (kg >= 1 ? "千克" : "克");
            if (listUnknownGoods && unknown.Count > 0)
            {
                desc += "\r\n以下商品没有重量，未计入：\r\n" + string.Join("\r\n", unknown.Distinct());
            }
            return desc;
        }
    }
}
