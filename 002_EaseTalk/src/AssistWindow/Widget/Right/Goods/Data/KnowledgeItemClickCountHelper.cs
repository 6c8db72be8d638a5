/*
 * Keeps persisted counts per knowledge-base item name and compares two names by those counts.
 * Counts are loaded once in the static constructor, and the whole store is reset when it holds
 * more than 100000 entries. A click sets the clicked item to the top item's count plus 20, while a
 * use adds 1 and is skipped if the same item was marked within the last minute. The last-mark
 * times live only in memory and start empty on each run.
 */
using System;
using System.Collections.Concurrent;
using EaseTalkClientServerShare.Entity;
using System.Windows;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common.Trivial;
using ErenLib.FileSerializer;
using Newtonsoft.Json;
using EaseTalk.AssistWindow;
using System.Web;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// 竞品库商品点击计数
    /// </summary>
    internal class KnowledgeItemClickCountHelper
    {
        private static System.Collections.Concurrent.ConcurrentDictionary<string, int> _dict;

        private static SeriableObject<System.Collections.Concurrent.ConcurrentDictionary<string, int>> _so;

        /// <summary>
        /// 每个商品上次统计点击的时间
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> _latestMarkTimeDict = new ConcurrentDictionary<string, DateTime>();

        static KnowledgeItemClickCountHelper()
        {
            try
            {
                _so = new SeriableObject<ConcurrentDictionary<string, int>>(ImportantLocalFileConstHelper.KnowledgeItemClickCountDictStoreFolda, () => new ConcurrentDictionary<string, int>(), true, true, true);
                // Above 100000 entries the loaded data is replaced by an empty dictionary and
                // flagged dirty, so the reset is stored as well.
                if (_so.Data.Count > 100000)//超出10万条时重新清空数据
                {
                    _so.Data = new ConcurrentDictionary<string, int>();
                    _so.IsDirty = true;
                }
                _dict = _so.Data;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "从本地加载竞品库商品的点击计数数据失败");
            }
        }

        /// <summary>
        /// A name with no count compares as 0; for example, a left count of 3 against a right count
        /// of 5 gives a negative result, so ascending sorts put the more-counted name later.
        /// </summary>
        internal static int CompareKnowledgeClickCount(string leftGoodsName, string rightGoodsName)
        {
            int leftClickCount = _dict.xTryGetValue(leftGoodsName, 0);
            int rightClickCount = _dict.xTryGetValue(rightGoodsName, 0);
            return leftClickCount.CompareTo(rightClickCount);
        }

        /// <summary>
        /// 记录商品点击
        /// The clicked entry takes the count of the entry on top plus 20, so it sorts above it.
        /// </summary>
        public static void MarkGoodsClick(string clickedItemId, string topItemId)
        {
            // For example, a top item at 35 gives the clicked item 55, and an unknown top item
            // gives 20. The click also stamps the time, so a use of the same item within the next
            // minute is not counted.
            int score = _dict.xTryGetValue(topItemId, 0);
            // A count equal to int.MaxValue restarts from 10000 before the increment is added.
            if (score >= int.MaxValue)
                score = 10000;
            _dict[clickedItemId] = score + 20;
            _latestMarkTimeDict[clickedItemId] = DateTime.Now;
            _so.IsDirty = true;
        }

        /// <summary>
        /// 记录商品使用
        /// </summary>
        public static void MarkGoodsUsed(string goodsName)
        {
            // Throttling is per name and shares its timestamps with MarkGoodsClick.
            if (CheckIfMarkTooOften(goodsName))
                return;
            int score = _dict.xTryGetValue(goodsName, 0);
            if (score >= int.MaxValue)
                score = 10000;
            _dict[goodsName] = score + 1;
            _latestMarkTimeDict[goodsName] = DateTime.Now;
            _so.IsDirty = true;
        }

        /// <summary>
        /// 检查本商品计数频率是否太高粉在1分钟内
        /// </summary>
        /// <param name="goodsName"></param>
        /// <returns></returns>
        private static bool CheckIfMarkTooOften(string goodsName)
        {
            // A name never marked gets DateTime.MinValue, which lies far in the past, so its first
            // mark is not throttled.
            DateTime lastMarkTime = _latestMarkTimeDict.xTryGetValue(goodsName, DateTime.MinValue);
            return lastMarkTime.xElapse().TotalMinutes < 1;
        }
    }
}
