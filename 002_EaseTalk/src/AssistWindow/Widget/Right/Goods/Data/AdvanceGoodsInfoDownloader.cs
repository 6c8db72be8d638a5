/*
 * Fetches detail records for a seller's goods whose outer ID is empty and wraps each one as a
 * GoodsInfoAdvance keyed by NumIid. Both methods take the same path: download the basic goods
 * list, pick the NumIids whose OuterId is empty, fetch full items through ItemsSellerListGet, pass
 * the raw items to GoodsWeightManager, then wrap them. The first method limits the selection to
 * the caller's entities and returns the basic list through an out parameter. The second scans the
 * whole list and keeps only items that have SKUs.
 */
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Top.Api;
using Top.Api.Request;
using Top.Api.Response;


namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    partial class AdvanceGoodsInfoDownloader
    {
        /// <summary>
        /// Only entities that are present in the seller's basic list and have an empty OuterId get
        /// an advanced entry; basicGoodsInfoDict receives every downloaded basic item keyed by
        /// NumIid.
        /// </summary>
        public static Dictionary<long, GoodsInfoAdvance> DownloadGoodsVariation(List<EaseTalkClientServerShare.Entity.GoodsKnowledgeEntity> ent, string seller, out Dictionary<long, GoodsInfoBasic> basicGoodsInfoDict)
        {
            Dictionary<long, GoodsInfoAdvance> result = new Dictionary<long, GoodsInfoAdvance>();
            Dictionary<long, GoodsInfoBasic> tmpdict = new Dictionary<long, GoodsInfoBasic>();
            // The out parameter is bound to tmpdict before the emptiness check, so a null or empty
            // ent still yields an empty dictionary, and later fills show through the same
            // instance.
            basicGoodsInfoDict = tmpdict;

            if (ent.xIsNotNullOrEmpty())
            {
                List<GoodsInfoBasic> basicGoodsInfoList = BasicGoodsInfoManager.Download(seller, true);
                // A failed download gives null: no goods are known then.
                foreach (var one in basicGoodsInfoList.xSafeForEach())
                {
                    // A repeated NumIid overwrites the earlier entry, so the last one wins.
                    tmpdict[one.NumIid] = one;
                }

                // Example: entities 1, 2 and 3, where the basic list holds 1 with an empty OuterId
                // and 2 with OuterId "A"; only 1 is selected, and 3 is dropped because it is not
                // in the list.
                var numiids = ent.Where(x => tmpdict.ContainsKey(x.NumIid) && tmpdict[x.NumIid].OuterId.xIsNullOrEmpty()).Select(y => y.NumIid).Create();
                if (numiids.xIsNotNullOrEmpty())
                {
                    List<Top.Api.Domain.Item> items = EaseTalk.TopApi.Goods.ItemsSellerListGet.DownGoodsDetail(seller, numiids);

                    // The weight manager sees the raw API items before they are wrapped.
                    GoodsWeightManager.HandleItemGetResponse(items, seller);

                    foreach (var one in items)
                    {
                        GoodsInfoAdvance tmp = new GoodsInfoAdvance(one);
                        result[tmp.NumIid] = tmp;
                    }
                }

            }
            return result;
        }


        /// <summary>
        /// Unlike DownloadGoodsVariation, every basic item with an empty OuterId is a candidate,
        /// not just a caller-supplied set.
        /// </summary>
        internal static Dictionary<long, GoodsInfoAdvance> GetItemsWithSku(string seller)
        {
            Dictionary<long, GoodsInfoAdvance> result = new Dictionary<long, GoodsInfoAdvance>();

            Dictionary<long, GoodsInfoBasic> tmpdict = new Dictionary<long, GoodsInfoBasic>();

            List<GoodsInfoBasic> basicGoodsInfoList = BasicGoodsInfoManager.Download(seller, true);
            foreach (var one in basicGoodsInfoList.xSafeForEach())
            {
                tmpdict[one.NumIid] = one;
            }

            // When the download gives null, the null-conditional leaves numiids null, the check
            // below fails, and an empty result is returned.
            var numiids = basicGoodsInfoList?.Where(x => x.OuterId.xIsNullOrEmpty()).Select(y => y.NumIid).Create();
            if (numiids.xIsNotNullOrEmpty())
            {
                List<Top.Api.Domain.Item> items = EaseTalk.TopApi.Goods.ItemsSellerListGet.DownGoodsDetail(seller, numiids);

                GoodsWeightManager.HandleItemGetResponse(items, seller);

                foreach (var one in items)
                {
                    GoodsInfoAdvance tmp = new GoodsInfoAdvance(one);
                    // Items without SKUs are left out of the result.
                    if (tmp.Skus.xIsNotNullOrEmpty())
                    {
                        result[tmp.NumIid] = tmp;
                    }
                }
            }
            return result;
        }
    }
}
