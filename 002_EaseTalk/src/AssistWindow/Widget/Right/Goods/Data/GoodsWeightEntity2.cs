/*
 * Keeps extra download details for a goods weight record (download time, weight-change time, a SKU
 * outer-id summary and sold quantity) as JSON in the record's Tag string. SetGoodsAdvInfo builds a
 * fresh GoodsAdvInfo from an Item and overwrites Tag, GetAdvInfo parses it back, and IsDown passes
 * the parsed DownTime to GoodsWeightDownMgr.
 */
using ErenLib;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    public class GoodsAdvInfo
    {
        public DateTime? DownTime;
        public DateTime? ModiTime;
        public string SkuOuterIds;
        public long SoldQuantity;
        public static void Test()
        {
            string str = @"{""$type"":""EaseTalk.AssistWindow.Widget.Right.Goods.Data.GoodsAdvInfo"", ""DownTime"":""2019-01-31T12:49:26"", ""SkuOuterIds"":null, ""SoldQuantity"":0}";
            var dd = Parse(str);
            Util.WriteTrace(dd.ToString());
        }
        /// <summary>
        /// A null or empty tag returns null without deserializing, so callers must handle a missing
        /// info object.
        /// </summary>
        public static GoodsAdvInfo Parse(string tag)
        {
            GoodsAdvInfo nfo = null;
            if (!string.IsNullOrEmpty(tag))
            {
                nfo = Util.DeserializeNoTypeName<GoodsAdvInfo>(tag);
            }
            return nfo;
        }
    }
    public static partial class GoodsWeightEntity2Ex
    {
        /// <summary>
        /// A null record, an empty Tag and an absent DownTime all reach GoodsWeightDownMgr.IsDown
        /// as null.
        /// </summary>
        public static bool IsDown(this GoodsWeightEntity2 a)
        {
            return GoodsWeightDownMgr.IsDown(a?.GetAdvInfo()?.DownTime);
        }
        public static GoodsAdvInfo GetAdvInfo(this GoodsWeightEntity2 a)
        {
            return GoodsAdvInfo.Parse(a?.Tag);
        }
        /// <summary>
        /// The whole Tag is replaced, so any earlier value not passed back in is lost; itm must not
        /// be null because SoldQuantity is read from it.
        /// </summary>
        public static void SetGoodsAdvInfo(this GoodsWeightEntity2 a, DateTime? downtime, DateTime? modi, Item itm)
        {
            GoodsAdvInfo nfo = new GoodsAdvInfo { DownTime = downtime, ModiTime = modi, SkuOuterIds = GetSkuOuterIds(itm), SoldQuantity = itm.SoldQuantity };
            a.Tag = Util.SerializeNoTypeName(nfo);
        }
        /// <summary>
        /// Builds one entry per SKU: OuterId, a dash, then the distinct property values passed to
        /// xToString with "_". A ';'-separated property that splits into exactly four ':' pieces
        /// contributes its fourth piece, and any other part is kept whole.
        /// </summary>
        private static string GetSkuOuterIds(Item itm)
        {
            string outerIds = itm.Skus?.Select(x =>
            {
                string outerId = x.OuterId;
                try
                {
                    var ss = x.PropertiesName.Split(';');
                    HashSet<string> props = new HashSet<string>();
                    foreach (var item in ss)
                    {
                        var dd = item.Split(':');
                        if (dd.Length == 4)
                        {
                            props.Add(dd[3]);
                        }
                        else
                            props.Add(item);
                    }
                    outerId = x.OuterId + "-" + props.xToString("_");
                }
                catch (Exception ex)
                {
                    // On any parsing failure the SKU falls back to its bare OuterId.
                    Log.Exception(ex, "");
                }
                return outerId;
            })?.xToString(", ")?.Trim();
            // An empty result is stored as null.
            if (outerIds == "")
                outerIds = null;
            return outerIds;
        }
    }
}
