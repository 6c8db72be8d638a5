/*
 * Keeps per-goods importance data, namely sold quantity and the three latest use times, in a
 * persisted concurrent dictionary keyed by numiid. The private Cache loads that dictionary once
 * through SeriableObject and seeds sold quantities from stored GoodsWeightEntity2 rows. The public
 * Get, Record and RecordSoldQuantity create items on demand and set the store's IsDirty flag after
 * each change. Items are mutated in place, so each change must be followed by a dirty mark on the
 * store.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    partial class GoodsImportanceHelper
    {
        public partial class Item
        {
            public long Numiid { get; set; }
            public long SoldQuantity { get; set; }
            /// <summary>
            /// Holds tick values from BatTime.Now, trimmed to at most three by Record.
            /// </summary>
            public List<long> Latest3UseTime { get; set; }
            
            /// <summary>
            /// Returns the largest of the stored ticks, which is the most recent use. The result is
            /// cached in _useTimeSum, where zero means not yet computed, and an empty or null list
            /// returns 0.
            /// </summary>
            public long GetUseTimeMax()
            {
                if (_useTimeSum == 0 && Latest3UseTime?.Count > 0)
                {
                    _useTimeSum = Latest3UseTime.Max();
                }
                return _useTimeSum;
            }


            //以下是非序列化属性 ------------->
            private long _useTimeSum = 0;

            /*以下使用需要序列化的属性重建 --->*/
            internal void Record()
            {
                // Appends the current ticks and, once there are more than three, keeps the three
                // largest. Example: [10,20,30] plus 40 becomes [40,30,20]. The list is only sorted
                // when trimmed.
                if (Latest3UseTime == null)
                {
                    Latest3UseTime = new List<long>();
                }
                Latest3UseTime.Add(BatTime.Now.Ticks);
                if (Latest3UseTime.Count > 3)
                {
                    Latest3UseTime = Latest3UseTime.OrderByDescending(x => x).Take(3).ToList();
                }
                // Clears the cached maximum so that the next GetUseTimeMax recomputes it from the
                // updated list.
                _useTimeSum = 0;
            }
            /*<--- 以下使用需要序列化的属性重建*/

            //<------------- 非序列化属性以上
        }


        private class Cache
        {
            static SeriableObject<ConcurrentDictionary<long, Item>> _so;

            //不需要Lock, 因为是ConcurrentDictionary
            static ConcurrentDictionary<long, Item> _dict;
            static Cache()
            {
                try
                {
                    // The store is named "GoodsForCustomerNotifyHelper" and starts as an empty
                    // dictionary when nothing is saved.
                    _so = new SeriableObject<ConcurrentDictionary<long, Item>>("GoodsForCustomerNotifyHelper", () => new ConcurrentDictionary<long, Item>(), true, true, true);
                    _dict = _so.Data;

                    //初次加载旧数据
                    DbHelper.ForEach<GoodsWeightEntity2>(ent =>
                    {
                        GoodsAdvInfo advInfo = ent.GetAdvInfo();
                        // Only stored rows with a positive sold quantity are used for seeding.
                        if (advInfo != null && advInfo.SoldQuantity > 0)
                        {
                            var existsItem = DictionaryEx.xTryGetValue(_dict, ent.NumIid, null);

                            long? existsValue = existsItem?.SoldQuantity;
                            long thisValue = advInfo.SoldQuantity;
                            // A new item (existsValue is null) or a changed quantity is written;
                            // an equal quantity leaves the store clean.
                            if (existsValue != thisValue)
                            {
                                if (existsItem == null)
                                {
                                    existsItem = new Item { Numiid = ent.NumIid };
                                    _dict[ent.NumIid] = existsItem;
                                }

                                existsItem.SoldQuantity = advInfo.SoldQuantity;
                                _so.IsDirty = true;
                            }
                        }
                    }, null, true);
                }
                catch (System.Exception ex)
                {
                    // A failure here is only logged, so the static members keep whatever was
                    // assigned before the exception.
                    Log.Exception(ex);
                }
            }
            static public Item Get(long numiid)
            {
                // Returns null for an unknown numiid.
                return DictionaryEx.xTryGetValue(_dict, numiid, null);
            }

            internal static void Add(Item item)
            {
                // Replaces any item already stored under the same numiid.
                _dict[item.Numiid] = item;
                _so.IsDirty = true;
            }

            /// <summary>
            /// Needed after changing an item in place, because the dictionary itself does not see
            /// that change.
            /// </summary>
            internal static void MarkDirty()
            {
                _so.IsDirty = true;
            }
        }


        static public Item Get(long numiid)
        {
            return Cache.Get(numiid);
        }

        /// <summary>
        /// Fetches or creates the item, adds a use time to it, then marks the store dirty.
        /// </summary>
        static public void Record(long numiid)
        {
            Item item = Get(numiid);
            if (item == null)
            {
                item = new Item { Numiid = numiid };
                Cache.Add(item);
            }
            item.Record();
            Cache.MarkDirty();
        }
        static public void RecordSoldQuantity(long numiid, long latest)
        {
            Item item = Get(numiid);
            // A missing item compares as null, which differs from any latest value, so it is
            // created. Example: a stored 5 with latest 5 changes nothing, while latest 7 updates
            // it and marks the store dirty.
            if (item?.SoldQuantity != latest)
            {
                if (item== null)
                {
                    item = new Item { Numiid = numiid };
                    Cache.Add(item);
                }

                item.SoldQuantity = latest;
                Cache.MarkDirty();
            }
        }

    }
}
