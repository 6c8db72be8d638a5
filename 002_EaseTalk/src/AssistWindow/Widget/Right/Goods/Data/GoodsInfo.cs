/*
 * Holds goods data taken from a Top.Api Item in two parts: GoodsInfoBasic with title, price,
 * picture, seller categories and links, and GoodsInfoAdvance with weight and SKUs. Both
 * constructors copy the raw strings from Item. Getters parse those strings lazily and cache the
 * results in private fields, so later reads skip the conversion. GoodsInfoBasic.ConvertTo turns a
 * list of Items into basic records, logging and dropping any that fail to convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Top.Api.Domain;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    public class GoodsInfo
    {
        public GoodsInfoBasic BasicInfo;
        public GoodsInfoAdvance AdvanceInfo;
    }

    public partial class GoodsInfoAdvance
    {
        public long NumIid;
        public List<SkuItem> Skus; // 载入成功后才用得到，需要从服务未中载入
        public string ItemWeightStr;
        /// <summary>
        /// double.MinValue marks a weight not parsed yet; ItemWeight replaces it on first read.
        /// </summary>
        private double _itemWeight = double.MinValue;
        public DateTime DownTime;

        public GoodsInfoAdvance() { }
        public GoodsInfoAdvance(Item item)
        {
            DownTime = BatTime.Now;
            ItemWeightStr = item.ItemWeight;
            NumIid = item.NumIid;
            Skus = GenSkus(item);
        }

        public double ItemWeight
        {
            get
            {
                if (_itemWeight == double.MinValue)
                {
                    _itemWeight = Convert.ToDouble(this.ItemWeightStr);
                }
                return _itemWeight;
            }
        }

        /// <summary>
        /// 供展示用的重量描述
        /// </summary>
        public string WeightDesc
        {
            get
            {
                string rlt = "";
                // A weight of 1 or more is shown in kilograms with one decimal, e.g. 2.5 gives
                // "2.5公斤". From 0 up to just below 1 it is shown in grams truncated toward zero,
                // e.g. 0.5 gives "500克". A negative weight gives an empty string.
                if (ItemWeight >= 1)
                {
                    rlt = ItemWeight.ToString("0.0") + "公斤";
                }
                else if (ItemWeight >= 0)
                {
                    rlt = (int)(ItemWeight * 1000) + "克";
                }
                return rlt;
            }
        }


        public string AllSkuId()
        {
            // The SKU outer IDs are sorted before formatting, so the same SKU set gives the same
            // text whatever its order; null Skus gives an empty string.
            return Skus?.Select(x => x.OuterId).OrderBy(x => x)?.xToString() ?? "";
        }


        private List<SkuItem> GenSkus(Item item)
        {
            var skuList = new List<SkuItem>();
            // An item without SKUs comes with none (null), as the weight store reads it.
            foreach (var sku in item.Skus.xSafeForEach())
            {
                var skuItem = new SkuItem(sku);
                skuList.Add(skuItem);
            }
            return skuList;
        }
    }

    public partial class GoodsInfoBasic
    {
        public long NumIid;
        public string Title;
        public string PicUrl;
        public string PriceStr;
        private string _priceStrWithInitial;
        private double _price = double.MinValue;
        public long OnSailCount;
        public string SellerCidsCsv;
        private string[] _sellerCidArr = null;
        private HashSet<long> _sellerCidLong = null;

        public bool HasShowcase;
        public string OuterId;
        public DateTime Modified;

        public string PriceStrWithInitial
        {
            get
            {
                // Built once from PriceStr on first read and not rebuilt if PriceStr changes
                // later.
                if (_priceStrWithInitial == null)
                {
                    _priceStrWithInitial = "¥" + ShowPrice(PriceStr.Trim());
                }
                return _priceStrWithInitial;
            }
        }

        /// <summary>
        /// 按显示习惯去掉价格末尾多余的零
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string ShowPrice(string p)
        {
            // Only a price with exactly two decimals is trimmed: "12.50" becomes "12.5" and
            // "12.00" becomes "12", while "12.05" and "12.5" stay as they are.
            if (p.LastIndexOf('.') == p.Length - 3)
            {
                if (p.EndsWith("0"))
                {
                    p = p.Substring(0, p.Length - 1);
                    if (p.EndsWith("0"))
                    {
                        p = p.Substring(0, p.Length - 1);
                        if (p.EndsWith("."))
                        {
                            p = p.Substring(0, p.Length - 1);
                        }
                    }
                }
            }
            return p;
        }

        public double Price
        {
            get
            {
                // Uses the same unparsed sentinel as _itemWeight.
                if (_price == double.MinValue)
                {
                    _price = Convert.ToDouble(this.PriceStr);
                }
                return _price;
            }
        }


        /// <summary>
        /// 如果字段为空，返回空String数组
        /// </summary>
        public string[] SellerCidArr
        {
            get
            {
                if (_sellerCidArr == null)
                {
                    // A blank value or a lone "0" means no seller categories. Otherwise empty
                    // pieces are dropped, so "12,,34," gives ["12","34"].
                    if (string.IsNullOrEmpty(SellerCidsCsv) || SellerCidsCsv.Trim() == "0")
                    {
                        _sellerCidArr = new string[0];
                    }
                    else
                    {
                        _sellerCidArr = SellerCidsCsv.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
                return _sellerCidArr;
            }
        }

        public HashSet<long> SellerCidLong
        {
            get
            {
                // Each piece that Convert.ToInt64 rejects is logged and left out, so the set can
                // hold fewer IDs than SellerCidArr.
                if (_sellerCidLong == null)
                {
                    _sellerCidLong = new HashSet<long>();
                    var arr = SellerCidArr;
                    foreach (var item in arr.xSafeForEach())
                    {
                        try
                        {
                            _sellerCidLong.Add(Convert.ToInt64(item));
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e, "SellerCid错误",itemno: 120);
                        }
                    }
                }
                return _sellerCidLong;
            }
        }

        public string GoodsUrl
        {
            get
            {
                return Params.ItemUrlPrefix + NumIid;
            }
        }

        public string SmartUrl(string buyer)
        {
            // IsTmallShop can return null; both null and false give the ordinary ItemUrlPrefix
            // link.
            bool? isTmall = Params.IsTmallShop(buyer);
            if (isTmall == true)
            {
                return "https://detail.tmall.com/item.htm?id=" + NumIid;  // 加上tmall
            }
            else
            {
                return Params.ItemUrlPrefix + NumIid;   // 普通链接
            }
        }

        public GoodsInfoBasic() { }
        public GoodsInfoBasic(Item item)
        {
            HasShowcase = item.HasShowcase;
            // Convert.ToDateTime throws on text it cannot parse, and ConvertTo catches that per
            // item.
            Modified = Convert.ToDateTime(item.Modified);
            OnSailCount = item.Num;
            NumIid = item.NumIid;
            OuterId = item.OuterId;
            PicUrl = item.PicUrl;
            PriceStr = item.Price;
            SellerCidsCsv = item.SellerCids;
            Title = item.Title;
        }

        public static List<GoodsInfoBasic> ConvertTo(List<Item> ilist)
        {
            var rlt = new List<GoodsInfoBasic>();
            // A failing item is logged and skipped, so the result can be shorter than the input.
            foreach (var item in ilist.xSafeForEach())
            {
                try
                {
                    var gbi = new GoodsInfoBasic(item);
                    rlt.Add(gbi);
                }
                catch (Exception e)
                {
                    Log.Exception(e, "单个GoodsConvert错误", itemno: 185);
                }
            }
            return rlt;
        }
    }
}
