/*
 * Learns the on-screen layout of a chat window by voting on observed values, and uses it to
 * classify chat rows. Each feature setter records an observation in an ItemHitInfoGroup. The
 * getter returns whichever value ranks first by recent hit count, or null when none has been seen.
 * IsSpeakerRow checks a row's column count, widths, left margin, time column and nickname colour
 * against these learned values. ConvertColorToRole maps a nickname colour to buyer or seller.
 * QnOcrParams supplies a content-row indent threshold scaled by ComputerInfo.XMagnify.
 */
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk;
using EaseTalk.HistoryChatRecord;
using ErenLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EaseTalk.QnOcr
{
    class QnOcrParams
    {
        private const int MinContentRowIndentLessThanSpeakerRowValueDefault = 6; //内容行缩进（与说话行比）默认值

        /// <summary>
        /// -1 marks the value as not yet computed; the getter fills it on first read.
        /// </summary>
        private static int _MinContentRowIndentLessThanSpeakerRowValue = -1; //（内容行缩进最小值）低于说话行值；

        public static int MinContentRowIndentLessThanSpeakerRowValue //内容行与说话行最小缩进差值
        {
            get
            {
                if (_MinContentRowIndentLessThanSpeakerRowValue < 0)
                {
                    // Example: with XMagnify 1.25, 6 × 1.25 = 7.5, which is rounded up to 8. The
                    // result is computed once and reused on later reads.
                    _MinContentRowIndentLessThanSpeakerRowValue = (int)Math.Ceiling(MinContentRowIndentLessThanSpeakerRowValueDefault * ComputerInfo.XMagnify);
                }

                return _MinContentRowIndentLessThanSpeakerRowValue;
            }
        }
    }

    /// <summary>
    /// 某qn的ocr特征，在不同页面此ocr特征可能不同
    /// </summary>
    static class QnOcrFeature
    {
        #region 静态成员



        /// <summary>
        /// Each static feature below pairs a voting group with a nullable property. Setting null is
        /// ignored, setting a value counts as one more hit for it, and reading returns the
        /// top-ranked value.
        /// </summary>
        private static ItemHitInfoGroup<Color> _sellerNameColor = new ItemHitInfoGroup<Color>();
        /// <summary>
        /// 客服昵称颜色
        /// </summary>
        public static Color? SellerNameColor
        {
            get
            {
                Color? ret = null;
                Color _sellerNameColor;
                // Returns null until at least one seller colour has been set.
                if (QnOcrFeature._sellerNameColor.TryGetFirstItem(out _sellerNameColor))
                {
                    ret = _sellerNameColor;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._sellerNameColor.AddItem(value.Value);
                }
            }
        }

        private static ItemHitInfoGroup<Size> _sellerNameSize = new ItemHitInfoGroup<Size>();
        /// <summary>
        /// 客服昵称大小
        /// </summary>
        public static Size? SellerNameSize
        {
            get
            {
                Size? ret = null;
                Size _sellerNameSize;
                if (QnOcrFeature._sellerNameSize.TryGetFirstItem(out _sellerNameSize))
                {
                    ret = _sellerNameSize;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._sellerNameSize.AddItem(value.Value);
                }
            }
        }

        /// <summary>
        /// Margin votes: IsSpeakerRow reads this through .Value, so it must be set before rows are
        /// classified.
        /// </summary>
        private static ItemHitInfoGroup<int> _SpeakerRowLeftMargin = new ItemHitInfoGroup<int>();
        /// <summary>
        /// 说话行左边距
        /// </summary>
        public static int? SpeakerRowLeftMargin
        {
            get
            {
                int? ret = null;
                int SpeakerRowLeftMargin;
                if (_SpeakerRowLeftMargin.TryGetFirstItem(out SpeakerRowLeftMargin))
                {
                    ret = SpeakerRowLeftMargin;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    _SpeakerRowLeftMargin.AddItem(value.Value);
                }
            }
        }

        /// <summary>
        /// Not required by HasCachedSpeakerRowInfo and not read by IsSpeakerRow.
        /// </summary>
        private static ItemHitInfoGroup<int> _ContentLeftMargin = new ItemHitInfoGroup<int>();
        /// <summary>
        /// 消息左边距
        /// </summary>
        public static int? ContentLeftMargin
        {
            get
            {
                int? ret = null;
                int _ContentLeftMargin;
                if (QnOcrFeature._ContentLeftMargin.TryGetFirstItem(out _ContentLeftMargin))
                {
                    ret = _ContentLeftMargin;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._ContentLeftMargin.AddItem(value.Value);
                }
            }
        }

        private static ItemHitInfoGroup<Color> _BuyerNameColor = new ItemHitInfoGroup<Color>();
        /// <summary>
        /// 客户昵称颜色
        /// </summary>
        public static Color? BuyerNameColor
        {
            get
            {
                Color? ret = null;
                Color _BuyerNameColor;
                if (QnOcrFeature._BuyerNameColor.TryGetFirstItem(out _BuyerNameColor))
                {
                    ret = _BuyerNameColor;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._BuyerNameColor.AddItem(value.Value);
                }
            }
        }

        private static ItemHitInfoGroup<Color> _TimeColumnColor = new ItemHitInfoGroup<Color>();
        /// <summary>
        /// 时间文字区颜色
        /// </summary>
        public static Color? TimeColumnColor
        {
            get
            {
                Color? ret = null;
                Color _TimeColumnColor;
                if (QnOcrFeature._TimeColumnColor.TryGetFirstItem(out _TimeColumnColor))
                {
                    ret = _TimeColumnColor;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._TimeColumnColor.AddItem(value.Value);
                }
            }
        }


        /// <summary>
        /// Also widens the time-column width tolerance in Is时间列宽度.
        /// </summary>
        private static ItemHitInfoGroup<int> _TimeColumnHeight = new ItemHitInfoGroup<int>();
        /// <summary>
        /// 时间文字区高度
        /// </summary>
        public static int? TimeColumnHeight
        {
            get
            {
                int? ret = null;
                int _TimeColumnHeight;
                if (QnOcrFeature._TimeColumnHeight.TryGetFirstItem(out _TimeColumnHeight))
                {
                    ret = _TimeColumnHeight;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._TimeColumnHeight.AddItem(value.Value);
                }
            }
        }

        private static ItemHitInfoGroup<int> _TimeColumnWidth = new ItemHitInfoGroup<int>();
        /// <summary>
        /// 时间文字区宽度
        /// </summary>
        public static int? TimeColumnWidth
        {
            get
            {
                int? ret = null;
                int _TimeColumnWidth;
                if (QnOcrFeature._TimeColumnWidth.TryGetFirstItem(out _TimeColumnWidth))
                {
                    ret = _TimeColumnWidth;
                }
                return ret;
            }
            set
            {
                if (value != null)
                {
                    QnOcrFeature._TimeColumnWidth.AddItem(value.Value);
                }
            }
        }

        /// <summary>
        /// Latches to true once all six speaker-row features have values and is never reset.
        /// ContentLeftMargin and SellerNameSize are not part of the check.
        /// </summary>
        private static bool _HasCachedSpeakerRowInfo = false;
        /// <summary>
        /// 已缓存speaker行('昵称，时间，内容列')的的信息；
        /// </summary>
        public static bool HasCachedSpeakerRowInfo
        {
            get
            {
                if (!_HasCachedSpeakerRowInfo)
                {
                    _HasCachedSpeakerRowInfo = SpeakerRowLeftMargin != null &&
                                               TimeColumnHeight != null &&
                                               TimeColumnWidth != null &&
                                               TimeColumnColor != null &&
                                               BuyerNameColor != null &&
                                               SellerNameColor != null;
                }

                return _HasCachedSpeakerRowInfo;
            }
        }







        /// <summary>
        /// Keeps up to MaxCachedItemCount distinct values with their hit histories. TryGetFirstItem
        /// re-sorts before each read, so the best-ranked value is returned. All access goes through
        /// _synObj; lock is reentrant, so the nested locks in _Sort and GetItemHitInfo do not
        /// deadlock.
        /// </summary>
        class ItemHitInfoGroup<T>
        {
            List<ItemHitInfo<T>> _iclist = new List<ItemHitInfo<T>>(); //项缓存信息	

            bool _needResort = true;

            object _synObj = new object();

            public int MaxCachedItemCount = 5; //最大缓存数


            public void AddItem(T item) //添加一项
            {
                lock (_synObj)
                {
                    _needResort = true;

                    ItemHitInfo<T> ich = GetItemHitInfo(item);
                    // A known value gets another hit. An unknown value is appended while there is
                    // room; once the list is full, it replaces whatever sits in the last slot,
                    // which after the most recent sort is the lowest-ranked value.
                    if (ich == null)
                    {
                        ich = new ItemHitInfo<T>(item);
                        if (_iclist.Count < MaxCachedItemCount)
                        {
                            _iclist.Add(ich);
                        }
                        else
                        {
                            _iclist[_iclist.Count - 1] = ich;
                        }
                    }
                    else
                    {
                        ich.AddHit();
                    }
                }
            }

            public bool TryGetFirstItem(out T item) //取一项
            {
                bool ret = false;
                item = default(T);

                lock (_synObj)
                {
                    if (_iclist.Count > 0)
                    {
                        _Sort();

                        item = _iclist[0].Item;
                        ret = true;
                    }
                }

                return ret;
            }

            void _Sort() //排序
            {
                lock (_synObj)
                {
                    // Ranks values by hit count, highest first. Ties go to the item with the later
                    // OldestHitTime. Example: A and B both have 5 hits, with OldestHitTime 10:00
                    // and 10:05; B ranks first.
                    _iclist.Sort((l, r) =>
                    {
                        int ret = r.ItemCacheCount.CompareTo(l.ItemCacheCount);

                        if (ret == 0)
                        {
                            ret = r.OldestHitTime.CompareTo(l.OldestHitTime);
                        }

                        return ret;
                    });

                    _needResort = false;
                }
            }

            ItemHitInfo<T> GetItemHitInfo(T item) //返回缓存列信息
            {
                ItemHitInfo<T> ret = null;

                lock (_synObj)
                {
                    // Uses the default equality comparer, so Color and Size values match by value.
                    foreach (var xxx in _iclist)
                    {
                        if (EqualityComparer<T>.Default.Equals(xxx.Item, item))
                        {
                            ret = xxx;
                            break;
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Records the times a value was seen, keeping at most the last MaxItemCountOfQueue
        /// timestamps. The hit count used for ranking is therefore capped at 5.
        /// </summary>
        class ItemHitInfo<T>
        {
            public T Item { get; private set; }

            ConcurrentQueue<DateTime> HitTime = new ConcurrentQueue<DateTime>(); //计数时间队列

            const int MaxItemCountOfQueue = 5; //队列最大项个数

            DateTime _oldestHitTime = DateTime.MinValue;


            /// <summary>
            /// Construction counts as the first hit, so a new value starts with a count of 1.
            /// </summary>
            public ItemHitInfo(T item)
            {
                Item = item;
                AddHit();
            }

            public void AddHit()
            {
                HitTime.Enqueue(DateTime.Now);
                // Trims the queue to 5 entries and remembers the last timestamp removed. From then
                // on, OldestHitTime reports that timestamp.
                while (HitTime.Count > MaxItemCountOfQueue)
                {
                    if (HitTime.TryDequeue(out var x))
                    {
                        _oldestHitTime = x;
                    }
                }
            }

            public DateTime OldestHitTime
            {
                get
                {
                    // Before any trimming, the field is still MinValue, so the getter falls back
                    // to the queue's front entry, the first recorded hit.
                    if (_oldestHitTime == DateTime.MinValue && HitTime.Count > 0)
                    {
                        DateTime v;
                        if (HitTime.TryPeek(out v))
                        {
                            _oldestHitTime = v;
                        }
                    }

                    return _oldestHitTime;
                }
            }

            public int ItemCacheCount //命中次数
            {
                get
                {
                    return HitTime.Count;
                }
            }
        }


        #endregion


        #region 类方法

        /// <summary>
        /// 根据行特征p返回是否说话行
        /// </summary>
        public static bool IsSpeakerRow(ChatRowRegion x)
        {
            bool ret = false;

            try
            {
                // The cheap structural checks run before the feature comparisons. The comparisons
                // use .Value on the learned features, so if any is unset, an
                // InvalidOperationException is thrown, caught and logged, and the row is reported
                // as not a speaker row.
                ret = x.Colums.Length == 2
                      && x.Colums[0].RegionType == ColRegionTypeEnum.Text
                      && x.Colums[1].RegionType == ColRegionTypeEnum.Text
                      && x.Colums[0].TightRegion.Region.Width > 30
                      && x.Colums[1].TightRegion.Region.Width > 50
                      && Is说话行左边距(x.LeftMargin)
                      && Is时间列(x.Colums[1])
                      && Is说话人昵称颜色(x.Colums[0].DarkMostColorExcepBackColor);
            }
            catch (Exception ee)
            {
                Log.Exception(ee);
            }

            return ret;
        }

        static bool Is说话行左边距(int v)
        {
            // Accepts a difference under 8 pixels. Example: with a learned margin of 20, margins
            // 13 to 27 pass.
            return Math.Abs(SpeakerRowLeftMargin.Value - v) < 8;
        }

        static bool Is说话人昵称颜色(Color v)
        {
            return Is客户消息昵称颜色(v) ||
                   Is客服消息昵称颜色(v);
        }

        public static bool Is客服消息昵称颜色(Color v)
        {
            return Is类似颜色(SellerNameColor, v);
        }

        static bool Is类似颜色(Color? r, Color v)
        {
            // A colour is similar when ColorEx.xCalcSimilarity scores it at least 0.95 against the
            // learned colour.
            return ColorEx.xCalcSimilarity(r.Value, v) >= 0.95;
        }

        public static bool Is客户消息昵称颜色(Color v)
        {
            return Is类似颜色(BuyerNameColor, v);
        }

        static bool Is时间列(ChatColRegion v)
        {
            return Is时间列高度(v.TightRegion.Region.Height) &&
                   Is时间列宽度(v.TightRegion.Region.Width) &&
                   Is时间列颜色颜色(v.DarkMostColorExcepBackColor);
        }

        static bool Is时间列颜色颜色(Color v)
        {
            return Is类似颜色(TimeColumnColor, v);
        }

        static bool Is时间列宽度(int v)
        {
            // The tolerance is the larger of 25 and three times the learned height. Example:
            // height 12 gives 36, so with a learned width of 80, widths 45 to 115 pass. Height 6
            // gives 18, so 25 is used.
            return Math.Abs(v - TimeColumnWidth.Value) < Math.Max(25, TimeColumnHeight.Value * 3);
        }

        static bool Is时间列高度(int v)
        {
            // Heights pass when they differ from the learned height by at most 3 pixels.
            return Math.Abs(v - TimeColumnHeight.Value) < 4;
        }


        internal static Statement.Role ConvertColorToRole(Color v)
        {
            // The buyer colour is tested first, so a colour similar to both nicknames maps to
            // Buyer. Both colours must already be learned, because there is no catch around the
            // .Value calls here.
            if (Is客户消息昵称颜色(v))
                return Statement.Role.Buyer;
            else if (Is客服消息昵称颜色(v))
                return Statement.Role.Seller;
            else
                return Statement.Role.Unknown;
        }
        #endregion
    }
}
