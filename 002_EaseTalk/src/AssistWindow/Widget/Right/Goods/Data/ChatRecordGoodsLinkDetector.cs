/*
 * Finds the goods IDs attached to chat statements that are new since the previous call for the
 * same pair of chat participants. GetLinkGoods looks up a marker for the pair in a shared static
 * cache. It has ParseGoodsLink scan only the statements after that marker, then stores the
 * dialog's last statement as the new marker, so each call reports only fresh links. GetTalkedGoods
 * narrows this to buyer statements and returns one ID.
 */
using EaseTalk.HistoryChatRecord;
using System;
using System.Collections.Generic;
using System.Linq;
using Top.Api.Domain;
using ErenLib.Collection;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    class ChatRecordGoodsLinkDetector
    {
        /// <summary>
        /// Marker for the last statement seen in a pair's dialog; only Time is used to find where
        /// the next scan resumes.
        /// </summary>
        private class Item
        {
            public DateTime Time; // mustbe unique for each chatrecord
            public string Text; // mustbe unique for each chatrecord
        }
        /// <summary>
        /// Shared by all calls and keyed by GoodsLinkKey, so a pair's marker persists from one call
        /// to the next.
        /// </summary>
        private static Cache<string, Item> _cache = new Cache<string, Item>(500);

        internal static HashSet<long> GetLinkGoods(FenraTro.ChatDeskNs.ChatDesk history, Dialog dialog, bool onlyBuyerLinks = false)
        {
            HashSet<long> rlt = null;

            if (history != null && dialog != null && dialog.Statements != null && dialog.Statements.Count > 0)
            {
                var key = GoodsLinkKey(history.Buyer, history.Seller);
                Item lastGoodsLink = null;
                if (_cache.ContainsKey(key))
                {
                    lastGoodsLink = _cache[key];
                }
                rlt = ParseGoodsLink(dialog, lastGoodsLink, onlyBuyerLinks);

                // 赋值，为了下次识别新数据用
                Statement last = dialog.Statements.Last();
                // Written even when no IDs were found, so the next call starts after this
                // statement.
                _cache[key] = new Item()
                {
                    Text = last.Message,
                    Time = last.Time,
                };
            }
            // Null input or an empty dialog returns an empty set, never null, and leaves the cache
            // untouched.
            return rlt ?? new HashSet<long>();
        }

        /// <summary>
        /// The goods whose knowledge the goods tab shows as the chat record changes, while the
        /// option 买家谈及商品时显示商品知识 (Params.IsShowGoodsKnowledgeWhenBuyerTalkIt) is on: the
        /// last goods the buyer linked since the last look; null when there is none or the option
        /// is off.
        /// </summary>
        internal static long? GetTalkedGoods(FenraTro.ChatDeskNs.ChatDesk desk, Dialog dialog)
        {
            if (!Common.Params.IsShowGoodsKnowledgeWhenBuyerTalkIt) return null;
            var numiids = GetLinkGoods(desk, dialog, true);
            return numiids.Count > 0 ? numiids.Last() : (long?)null;
        }

        private static HashSet<long> ParseGoodsLink(Dialog dialog, Item last, bool onlyBuyer)
        {
            var rlt = new HashSet<long>();

            // 找到上次记录的位置
            // 使用时间进行判断，而没有使用文本，是为了方便在任意地方加上GoodsLink
            int start = last == null ? 0 : dialog.Statements.FindIndex(x => x.Time == last.Time);
            // FindIndex gives -1 when the marker's time is no longer in the dialog, so the scan
            // restarts from the first statement; a match at index 0 also scans from the start.
            if (start <= 0) start = -1;
            for (int i = start + 1; i < dialog.Statements.Count; i++)
            {
                Statement state = dialog.Statements[i];
                // New statements older than four hours, measured against BatTime.Now, are skipped;
                // with onlyBuyer set, statements by other roles are skipped too.
                if ((onlyBuyer == false || state.SpeakerRole == Statement.Role.Buyer) && (BatTime.Now - state.Time).TotalHours < 4 && state.ContextNumiids.xIsNullOrEmpty() == false)
                {
                    rlt.xAddRange(state.ContextNumiids);
                }
            }
            return rlt;
        }

        private static string GoodsLinkKey(string seller, string buyer)
        {
            return string.Format("{0}-{1}", seller, buyer);
        }
    }
}
