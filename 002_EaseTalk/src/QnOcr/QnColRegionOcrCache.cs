/*
 * Caches OCR results for chat column regions, so that a region whose pixels match an earlier one
 * can reuse the stored text. A lookup first finds an entry by a Key built from the region's width,
 * height, background pixel count, darkest colour and per-row background sums. It then confirms the
 * hit by comparing the per-column background sums stored in the Item. Save looks up the current
 * entry first and writes only when nothing usable is stored or the new OCR result differs from it.
 * One static cache is shared by every caller.
 */
using ErenLib.Collection;
using ErenLib.Misc;
using System;
using System.Collections.Concurrent;
using System.Drawing;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// 聊天选区ocr缓存
    /// </summary>
    static partial class QnColRegionOcrCache
    {
        #region 静态成员

        private static Cache<Key, Item> _cache = new Cache<Key, Item>(1000); //聊天选区ocr结果=》cache<选区细键，选区Ocr结果>

        #endregion



        /// <summary>
        /// Returns null when no entry matches the key, and also when an entry matches but its
        /// column background sums differ from the region's. Save passes in the key it has already
        /// built, so the key is not constructed twice.
        /// </summary>
        public static ChatColRegion.ColOcrResult TryGetValue(ChatColRegion ccr, Key key = null) //键取值
        {
            key = key ?? new Key(ccr); //获取选区ocr的细键
            ChatColRegion.ColOcrResult ret = null;

            Item itm = null;
            if (_cache.TryGetValue(key, ref itm, null))
            {
                if (itm.HitCacheCond_ColBackSums(ccr.TightRegion.ColBackSums)) //HitCacheCond:Hit
                    ret = itm.OcrResult;
            }

            return ret;
        }

        public static bool Save(ChatColRegion ccr) //键添值
        {
            bool ret = false;

            Key key = new Key(ccr);
            ChatColRegion.ColOcrResult result = TryGetValue(ccr, key);
            // Example: on the first save the lookup returns null, so the item is stored and true
            // is returned. Saving the same region again finds the entry; if IsDifferentFrom
            // reports no change, nothing is written and false is returned. A region with an equal
            // key but different column sums also gets null back, so it overwrites that entry.
            if (result == null || ccr.OcrResult.IsDifferentFrom(result)) //原ocr无结果或与当前ocr结果不同
            {
                _cache[key] = new Item(ccr); //添加：加入新键值
                ret = true;
            }

            return ret;
        }








        /// <summary>
        /// A cached value holding the region's key, its column background sums and its OCR result.
        /// TryGetValue compares the column sums to confirm a match before handing out the result.
        /// </summary>
        class Item
        {
            public readonly Key Key;


            public readonly ConstIntArray ColBackSums;

            /// <summary>
            /// 消息选区文字
            /// </summary>
            public readonly ChatColRegion.ColOcrResult OcrResult; //用于替代原ocr后的选区ocr结果



            public Item(ChatColRegion a)
            {
                Key = new Key(a); //chatColRegion到选区ocr细键
                ColBackSums = a.TightRegion.ColBackSums.Clone();

                OcrResult = a.OcrResult.MemberwiseClone2();
                // The cached result must have text, because callers receive it in place of a fresh
                // OCR.
                ErenLib.Util.Assert(OcrResult != null && OcrResult.Text != null);
            }



            /// <summary>
            /// Returns false when either array is null, so a region without column sums never hits.
            /// The hash codes are compared first as a cheap reject before the full Equals.
            /// </summary>
            public bool HitCacheCond_ColBackSums(ConstIntArray otherColBackSums)
            {
                bool ret = false;

                if (ColBackSums != null && otherColBackSums != null)
                {
                    ret = ColBackSums.GetHashCode() == otherColBackSums.GetHashCode() &&
                          ColBackSums.Equals(otherColBackSums);
                }

                return ret;
            }
        }

        /// <summary>
        /// 缓存细部键，用于提高检索精度
        /// </summary>
        public partial class Key : IEquatable<Key>
        {
            public readonly int Width; //选区宽

            public readonly int Height; //选区高

            public readonly int BackPixelCount; //back像素计数

            public readonly Color DarkMostColor; //选区最暗色

            public readonly ConstIntArray RowBackSum; //选区各行back像素总值

            private int? hashCode; //哈希值



            public Key(int width, int height, int backPixelCount, Color darkMostColor, ConstIntArray rowBackSum)
            {
                this.Width = width;
                this.Height = height;
                this.BackPixelCount = backPixelCount;
                this.DarkMostColor = darkMostColor;
                this.RowBackSum = rowBackSum.Clone();
            }



            #region 接口实现


            /// <summary>
            /// The four scalar fields must match. If either RowBackSum is null, the row sums are
            /// not compared, and the result rests on the scalars alone.
            /// </summary>
            public bool Equals(Key x) //ocr结果缓存：键比较
            {
                bool ret = false;

                if (x != null)
                {
                    ret = Width == x.Width &&
                          Height == x.Height &&
                          BackPixelCount == x.BackPixelCount &&
                          DarkMostColor == x.DarkMostColor;

                    if (ret)
                    {
                        if (RowBackSum != null && x.RowBackSum != null)
                        {
                            ret = RowBackSum.GetHashCode() == x.RowBackSum.GetHashCode() && RowBackSum.Equals(x.RowBackSum);
                        }
                    }
                }

                return ret;
            }




            public override bool Equals(object obj)
            {
                return Equals(obj as Key);
            }

            /// <summary>
            /// Computed once and stored in hashCode. RowBackSum is left out, so keys that differ
            /// only in row sums share a hash and are told apart by Equals; keys that are equal
            /// always share the four scalars and therefore the hash.
            /// </summary>
            public override int GetHashCode()
            {
                if (hashCode == null)
                {
                    hashCode = Width.GetHashCode() ^ Height.GetHashCode() ^
                    BackPixelCount.GetHashCode() ^ DarkMostColor.GetHashCode();
                }

                return hashCode.Value;
            }


            #endregion
        }
    }
}
