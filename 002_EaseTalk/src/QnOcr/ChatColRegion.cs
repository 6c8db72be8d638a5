/*
 * Describes one horizontal piece of a chat row found in a screenshot and decides whether it holds
 * an emoji, an image or text. The classifying constructor trims the box by the top and bottom
 * margins into TightRegion. Classify then tries EmojiRecognizer first and the IsImage size and
 * density test next; otherwise it marks the piece as text and records its darkest non-background
 * colour. The other constructor takes the type and colour from the caller and fills TightRegion's
 * pixel sums from the given SumArray straight away. Recognition results live in the nested
 * ColOcrResult, which wraps either a text-recognition result or a matched emoji.
 */
namespace EaseTalk.QnOcr {
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using ErenLib;
    using ErenLib.Misc;
    using System.Linq;
    using EaseTalk.QnOcr.Chat;

    class ChatColRegion {
        /// <summary>
        /// Shallow copy through MemberwiseClone: the clone shares ParentRow, TightRegion, OcrResult
        /// and the text bitmap with this instance, so a change made through either reference is
        /// seen by both.
        /// </summary>
        public ChatColRegion MemberwiseClone2() {
            return this.MemberwiseClone() as ChatColRegion;
        }

        public ColRegionTypeEnum RegionType;
        public const string ImageColRegionText = "{u:图片}";
        #region OCR Result
        public ImageRegion ColRegion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Bitmap _ImageOfText;
        public Bitmap GetImageOfText {
            get {
                return _ImageOfText;
            }
            set {
                _ImageOfText = value;
            }
        }
        private Color? _darkMostColor;
        /// <summary>
        /// Readable only for text columns; any other RegionType throws. Reading before any value
        /// has been stored also throws, from Nullable.Value. The setter does no type check, which
        /// lets the typed constructor store a colour as soon as it sets the type.
        /// </summary>
        public Color DarkMostColorExcepBackColor {
            get {
                if (RegionType != ColRegionTypeEnum.Text) throw new Exception();
                return _darkMostColor.Value;
            }
            set { _darkMostColor = value; }
        }
        /// <summary>
        /// The column's box with TopMargin and BottomMargin cut off, plus pixel sums over it. The
        /// sums stay at their defaults (count 0, arrays null) until InitSums runs, which happens
        /// only when the constructor is given a non-null SumArray.
        /// </summary>
        public class ColRegionNotIncludeMargin {
            public readonly ImageRegion Region;
            public int BackPixelCount;
            /// <summary>
            /// 行的非浅色像素个数
            /// </summary>
            public ConstIntArray RowBackSums;
            public ConstIntArray ColBackSums;
            public const int ColBackSumStep = 4;
            public ColRegionNotIncludeMargin(ImageRegion region, SumArray sums) {
                Region = region;
                if (sums != null) {
                    InitSums(sums);
                }
            }
            /// <summary>
            /// Fills all three statistics from the same SumArray. The per-row array gets one entry
            /// per row of Region; the per-column array gets one entry per sampled column.
            /// </summary>
            public void InitSums(SumArray sums) {
                BackPixelCount = sums.GetCount(this.Region);
                RowBackSums = GetRowBackSums(this.Region, sums);
                ColBackSums = GetColBackSums(this.Region, sums);
            }

            /// <summary>
            /// Reads only every ColBackSumStep-th column. For a width of 10, wc = ceil(10 / 4) = 3,
            /// and the loop reads columns ColumnStart, ColumnStart + 4 and ColumnStart + 8 into
            /// r[0..2].
            /// </summary>
            private ConstIntArray GetColBackSums(ImageRegion region, SumArray sums) {
                var wc = (int)Math.Ceiling(region.Width * 1.0 / ColBackSumStep);
                var r = new int[wc];
                var rowEnd = region.RowEnd;
                var rowStart = region.RowStart;
                for (int i = 0, j = region.ColumnStart; j <= region.ColumnEnd; j += ColBackSumStep, i++) {
                    r[i] = sums.GetColumnPureSum(j, rowStart, rowEnd);
                }
                return new ConstIntArray(r, false);
            }

            /// <summary>
            /// One entry per row from RowStart to RowEnd inclusive, each being the SumArray row sum
            /// over ColumnStart..ColumnEnd.
            /// </summary>
            private ConstIntArray GetRowBackSums(ImageRegion region, SumArray sums) {
                var r = new int[region.Height];
                var columnEnd = region.ColumnEnd;
                var columnStart = region.ColumnStart;
                for (int i = 0, j = region.RowStart; j <= region.RowEnd; j++, i++) {
                    r[i] = sums.GetRowPureSum(j, columnStart, columnEnd);
                }
                return new ConstIntArray(r, false);
            }
        }
        public ColRegionNotIncludeMargin TightRegion;
        public int OrderInTheLine;
        public ChatRowRegion ParentRow;
        public int TopMargin, BottomMargin;
        public ColOcrResult OcrResult;
        /// <summary>
        /// OCR结果
        /// </summary>
        public class ColOcrResult {
            public string Text;
            public object PurifyObject;
            public double MeanConfidence;
            public const double MinUseableMeanConfidence = 0.1;
            public double MinCharConfidence;
            public object Tag;
            /// <summary>
            /// MinCharConfidence is the lowest per-symbol confidence, or 0 when the result carries
            /// no symbol list. Tag keeps the source result object.
            /// </summary>
            public ColOcrResult(OcrResult ocrResult) {
                this.Text = ocrResult.Text;
                this.MeanConfidence = ocrResult.MeanConfidence;
                this.MinCharConfidence = ocrResult.Symbols == null ? 0 : ocrResult.Symbols.Min(x => x.Confidence);
                this.Tag = ocrResult;
            }
            /// <summary>
            /// An emoji match has a single confidence score, so it is stored as both the mean and
            /// the minimum.
            /// </summary>
            public ColOcrResult(EmojiItem item, double confi) {
                this.Text = item.Text;
                this.MeanConfidence = confi;
                this.MinCharConfidence = confi;
                this.Tag = item;
            }
            public ColOcrResult MemberwiseClone2() {
                return MemberwiseClone() as ColOcrResult;
            }
            /// <summary>
            /// The comparison is strict, so two results with equal mean confidence each return
            /// false against the other.
            /// </summary>
            public bool IsMoreConfidentThan(ColOcrResult x) {
                return MeanConfidence > x.MeanConfidence;
            }
            /// <summary>
            /// True when the text read differs from the other result's.
            /// </summary>
            public bool IsDifferentFrom(ColOcrResult x) {
                return Text != x.Text;
            }
        }
        #endregion
        #region New From Win32
        /// <summary>
        /// Scans every pixel of TightRegion and skips those whose RGB exactly equals the
        /// background. Of the rest it keeps the one with the smallest R+G+B. The search starts from
        /// white (sum 765), so if every pixel is background, or none is darker than white, the
        /// result is white. Among equal sums the first pixel met wins, reading row by row.
        /// </summary>
        public Color GetDarkMostColor(RgbBitmapDataHelper data, Color bkColor) {
            var bgr = bkColor.R;
            var bgg = bkColor.G;
            var bgb = bkColor.B;
            Color result = Color.FromArgb(255, 255, 255);
            int rvmin = result.R + result.G + result.B;
            data.GetColor(TightRegion.Region, (rr, gg, bb) => {
                if (rr != bgr || gg != bgg || bb != bgb) {
                    int sum = rr + gg + bb;
                    if (sum < rvmin) {
                        result = Color.FromArgb(rr, gg, bb);
                        rvmin = sum;
                    }
                }
            });

            return result;
        }
        /// <summary>
        /// Classifying factory. It passes false for the sums flag, so TightRegion's sums are not
        /// computed here.
        /// </summary>
        internal static ChatColRegion Create(int a, ChatRowRegion rowRegion, ImageRegion box, int topMargin, int bottomMargin, RgbBitmapDataHelper data, Color bkColor, SumArray sums) {
            var r = new ChatColRegion(a, rowRegion, box, topMargin, bottomMargin, data, bkColor, sums, false);
            return r;
        }

        /// <summary>
        /// x decides whether TightRegion computes its pixel sums now; Classify receives sums either
        /// way. Example: box rows 10..40 with topMargin 3 and bottomMargin 2 give a tight box of
        /// rows 13..38 over the same columns.
        /// </summary>
        public ChatColRegion(int a, ChatRowRegion rowRegion, ImageRegion box, int topMargin, int bottomMargin, RgbBitmapDataHelper data, Color bkColor, SumArray sums, bool x) {
            _darkMostColor = null;
            OrderInTheLine = a;
            ParentRow = rowRegion;
            ColRegion = box;
            TopMargin = topMargin;
            BottomMargin = bottomMargin;
            var tbox = new ImageRegion(box.RowStart + topMargin, box.RowEnd - bottomMargin
                , box.ColumnStart
                , box.ColumnEnd
            );
            TightRegion = new ColRegionNotIncludeMargin(tbox, x ? sums : null);
            // Classification reads TightRegion, so it must run after TightRegion is built.
            Classify(this, data, bkColor, sums);
        }

        /// <summary>
        /// Skips classification, because the caller supplies the type and the colour. The colour is
        /// stored for any type, but the getter returns it only for Text.
        /// </summary>
        public ChatColRegion(int a, ChatRowRegion rowRegion, ImageRegion box, int topMargin, int bottomMargin, ColRegionTypeEnum type, Color bkColor, SumArray sums) {
            _darkMostColor = null;
            OrderInTheLine = a;
            ParentRow = rowRegion;
            ColRegion = box;
            TopMargin = topMargin;
            BottomMargin = bottomMargin;
            RegionType = type;
            DarkMostColorExcepBackColor = bkColor;
            var tbox = new ImageRegion(box.RowStart + topMargin, box.RowEnd - bottomMargin
                , box.ColumnStart
                , box.ColumnEnd
            );
            TightRegion = new ColRegionNotIncludeMargin(tbox, sums);
        }
        private static void Classify(ChatColRegion col, RgbBitmapDataHelper data, Color bkColor, SumArray sums) {
            double r;
            // Emoji recognition runs first, so a region that matches an emoji is never tested as
            // an image.
            var z = EaseTalk.QnOcr.Chat.EmojiRecognizer.Recognize(col, data, bkColor, out r);
            if (z != null) {
                col.RegionType = ColRegionTypeEnum.Emoji;
                col.OcrResult = new ColOcrResult(z, r);
            } else if (IsImage(col, sums)) {
                col.RegionType = ColRegionTypeEnum.Image;
            } else {
                col.RegionType = ColRegionTypeEnum.Text;
                // Only text columns get a dark-most colour; reading it on any other type throws.
                col.DarkMostColorExcepBackColor = col.GetDarkMostColor(data, bkColor);
            }
        }
        /// <summary>
        /// 50 * ratio y
        /// </summary>
        static int ImageMagMinHeight;
        /// <summary>
        /// Scales the 50-pixel minimum image height by the vertical magnification and rounds up: a
        /// factor of 1.25 gives ceil(62.5) = 63.
        /// </summary>
        static ChatColRegion() {
            ImageMagMinHeight = (int)Math.Ceiling(ChatColRegion.ImageMinHeight * ComputerInfo.YMagnify);
            Util.Assert(ImageMagMinHeight > 0);
        }
        const int ImageMinHeight = 50;
        /// <summary>
        /// A column is an image when its tight height reaches ImageMagMinHeight. Below that height,
        /// a region taller and wider than 10 pixels with width/height under 1.5 is an image when
        /// the SumArray count covers less than 15% of its area. Example: 20 by 20 with a count of
        /// 50 gives 50/400 = 0.125, so true. Every other case is not an image.
        /// </summary>
        private static bool IsImage(ChatColRegion col, SumArray sums) {
            var re = false;
            var r = col.TightRegion.Region;
            if (r.Height >= ImageMagMinHeight) {
                re = true;
            } else if (r.Height > 10 && r.Width > 10) {
                var cr = r.Width * 1.0 / r.Height;
                if (cr < 1.5) {
                    var x = sums.GetCount(r.RowStart, r.RowEnd, r.ColumnStart, r.ColumnEnd);
                    //初略的判断
                    re = x * 1.0 / (r.Height * r.Width) < 0.15;
                }
            }
            return re;
        }

        #endregion
    }
}
