using System.Collections.Generic;
using System.Linq;
using EaseTalk.Common;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    partial class BasicGoodsInfoManager
    {
        /// <summary>
        /// 同款商品: the shop's goods that share an outer code with the item (an item outer id, or a
        /// SKU outer id as the weight download keeps them), the item itself included: id to title.
        /// Empty when the item has no outer code here.
        /// </summary>
        public static Dictionary<long, string> GetGoodsIdTitleDic(long numIid, string seller)
        {
            var rlt = new Dictionary<long, string>();
            var goods = UseAllGoodsInfoSync(TbNickHelper.GetMainPart(seller), false) ?? new List<GoodsInfoBasic>();
            var skuCodes = DbHelper.GetAllRecord<GoodsWeightEntity2>(GoodsWeightManager.IProc_Nick(seller))
                .GroupBy(w => w.NumIid)
                .ToDictionary(g => g.Key, g => g.First().GetAdvInfo()?.SkuOuterIds);
            var codes = goods.ToDictionary(g => g.NumIid, g => GetOuterCodes(g.OuterId, skuCodes.TryGetValue(g.NumIid, out var s) ? s : null));
            if (codes.TryGetValue(numIid, out var mine) && mine.Count > 0)
            {
                foreach (var g in goods)
                {
                    if (codes[g.NumIid].Overlaps(mine)) rlt[g.NumIid] = g.Title;
                }
            }
            return rlt;
        }

        /// <summary>The item's outer id and its SKUs' outer ids (SkuOuterIds: "outerId-props, ...").</summary>
        private static HashSet<string> GetOuterCodes(string outerId, string skuOuterIds)
        {
            var set = new HashSet<string>();
            if (!string.IsNullOrEmpty(outerId)) set.Add(outerId);
            foreach (var sku in (skuOuterIds ?? "").Split(new[] { ", " }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                int idx = sku.LastIndexOf('-');
                string code = idx > 0 ? sku.Substring(0, idx) : sku;
                if (!string.IsNullOrEmpty(code)) set.Add(code);
            }
            return set;
        }
    }
}
