/*
 * Downloads item details for a set of item ids in batches of at most twenty. Before returning
 * them, it rewrites each SKU's property names using the item's property aliases. DownGoodsDetail
 * splits the ids and merges the batches, and DownGoodsDetailLessThan21 makes one request per
 * batch. The two ReplaceToAliaPropName overloads and IndexOf parse the alias string and patch SKU
 * names in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ErenLib;
using ErenLib.Extensions;

using EaseTalkClientServerShare;

using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;

using EaseTalk.TopApi;

namespace EaseTalk.TopApi.Goods
{
    class ItemsSellerListGet
    {
        /// <summary>
        /// This is the batch size for one request; DownGoodsDetailLessThan21 asserts against it.
        /// </summary>
        public const int MaxOnePageCount = 20;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Item> DownGoodsDetail(string mainNick, HashSet<long> numIids) 
        {
            List<Item> goods = new List<Item>();
            // When the key check fails, nothing is downloaded and an empty list, not null, is
            // returned.
            if (TopKeyManager.CheckKey(mainNick))
            {
                Log.Info($"正在下载"
                 + " " +
                             $"-- 宝贝详情" + " " + $"-- {numIids?.Count} 个, 请稍后");

                var fields = "num_iid,title,type,outer_id,pic_url,created,delist_time,list_time,modified,num,price,cat_name,props_name,samCode,sku,bogoVersion,divide_order_fee,ecard_name,ecard_value,property_alias,item_weight,sold_quantity";

                // The batch count is rounded up: 45 ids give ceil(2.25) = 3 batches of 20, 20 and
                // 5.
                var n = (int)Math.Ceiling(numIids.Count * 1.0d / MaxOnePageCount);
                for (int i = 0; i < n; i++)
                {
                    var iids = new HashSet<long>(
                        numIids.Skip(i * MaxOnePageCount).Take(MaxOnePageCount));
                    if (iids.Count > 0)
                    {
                        var list = DownGoodsDetailLessThan21(
                            mainNick: mainNick,
                            fields: fields,
                            iids: iids);
                        // A failed batch returns null and is skipped, so the result can hold fewer
                        // items than were requested.
                        if (list != null)
                        {
                            goods.AddRange(list);
                        }
                    }
                }
            }
            return goods;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Item> DownGoodsDetailLessThan21(string mainNick, string fields, HashSet<long> iids)
        {
            Util.Assert(iids.Count <= MaxOnePageCount);

            List<Item> items = null;
            var request = new ItemsSellerListGetRequest();
            request.Fields = fields;
            request.NumIids = iids.xToString();

            var response = TopApiHelper.CallIfHasSsk<ItemsSellerListGetResponse>(mainNick, request);

            // Only items with a non-empty PropertyAlias get their SKU names rewritten.
            if (response?.IsError == false && response.Items != null)
            {
                foreach (Item item in response.Items)
                {
                    var alia = item.PropertyAlias;
                    if (!string.IsNullOrEmpty(alia))
                    {
                        ReplaceToAliaPropName(item.Skus, alia);
                    }
                }

                // This stays null when the response is missing or is an error.
                items = response.Items;
            }

            return items;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReplaceToAliaPropName(List<Sku> list, string alia)
        {
            try
            {
                /*
                 *  1627207:163994359:风格:复古港风;1627207:37626383:鞋码
                 * ======
                 * 1627207:163994359:风格
                 * 1627207:37626383:鞋码
                 */
                var datas = alia.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (datas == null || datas.Length == 0) return;

                // Maps the first two colon-separated fields of each alias entry to everything
                // after the second colon. For example, "1:2:A:B" gives key "1:2" and value "A:B".
                // Entries without a second colon, or ending right after it, are skipped. For
                // duplicate keys the first entry wins.
                var dict = new Dictionary<string, string>();
                int idx3rd;
                string pre, suf;
                foreach (var item in datas)
                {
                    idx3rd = IndexOf(item, ":", 2);
                    if (idx3rd > 0 && idx3rd + 1 < item.Length)
                    {
                        pre = item.Substring(0, idx3rd);
                        suf = item.Substring(idx3rd + 1);
                        if (!dict.ContainsKey(pre))
                            dict.Add(pre, suf);
                    }
                }


                for (int i = 0; i < list.Count; i++)
                {
                    // Each SKU's PropertiesName is split on ';', each part is rewritten, and the
                    // parts are joined back with ';'.
                    var proNames = list[i].PropertiesName.Split(';');
                    if (proNames == null) continue;

                    for (int j = 0; j < proNames.Length; j++)
                    {
                        proNames[j] = ReplaceToAliaPropName(proNames[j], dict);                        
                    }
                    string proNames_NEW = "";
                    foreach (var item in proNames)
                    {
                        proNames_NEW += item + ";";
                    }
                    // Removes the separator added after the last part; an empty name stays empty.
                    if(proNames_NEW.EndsWith(";"))
                        proNames_NEW = proNames_NEW.Substring(0, proNames_NEW.Length - 1);

                    list[i].PropertiesName = proNames_NEW;
                }

            }            
            catch (Exception exp)
            {
                // Any exception is logged and swallowed, and SKUs already processed keep their
                // rewritten names.
                Log.Exception(exp);
            }
        }

        /// <summary>
        /// Returns the index of the count-th occurrence of value, searching from index value.Length
        /// onward, so an occurrence at index 0 is not counted. It returns -1 if there are fewer
        /// occurrences and 0 if count is 0. For example, in "1:2:A:B" with count 2 it finds ':' at
        /// 1 and then at 3, returning 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int IndexOf(string text, string value, int count)
        {
            int idx = 0;
            for (int i = 0; i < count; i++)
            {
                idx = text.IndexOf(value, idx + value.Length);
                if (idx < 0) break;                
            }

            return idx;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReplaceToAliaPropName(string prop, Dictionary<string, string> dict)
        {
            foreach (var item in dict)
            {
                // The first key the part starts with is used, and the loop stops there whether or
                // not a replacement happened.
                if (prop.StartsWith(item.Key))
                {
                    // Keeps the first three fields and replaces the rest with the alias. For
                    // example, "1:2:X:Y" with key "1:2" mapped to "A:B" finds the third colon at
                    // index 5, giving "1:2:X" + ":A:B" = "1:2:X:A:B".
                    var idx = IndexOf(prop, ":", 3);
                    // With fewer than three colons the part is left unchanged.
                    if (idx > 0)
                    {
                        prop = prop.Substring(0, idx);
                        prop = prop + ":" + item.Value;
                    }

                    break;
                }
            }

            return prop;
        }
    }
}
