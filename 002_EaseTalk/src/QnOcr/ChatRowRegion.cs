/*
 * Holds one chat row found in a screenshot, with its background colour and its column pieces, and
 * sums up facts about those columns: which kinds they contain, an image/emoji count and the mean
 * height of the text columns.
 */
namespace EaseTalk.QnOcr {
    using System.Drawing;
    using System.Drawing.Imaging;
    using Chat;
    using ErenLib;
    using ErenLib.Extensions;

    class ChatRowRegion {
        public ImageRegion RowRegion;
        public int RightMarginToPageContentRightBoder;
        public int RowOrder;
        public Color BackgroundColor;
        public ChatColRegion[] DetailColumns;
        public ChatColRegion[] Colums;
        /// <summary>
        /// Stops at the first emoji column. This loop iterates through xSafeForEach rather than
        /// over Colums directly.
        /// </summary>
        internal bool ContainEmoji() {
            var r = false;
            foreach (var c in Colums.xSafeForEach()) {
                if (c.RegionType == ColRegionTypeEnum.Emoji) {
                    r = true;
                    break;
                }
            }
            return r;
        }
        public int LeftMargin {
            get { return RowRegion.ColumnStart; }
        }

        internal bool HaveTextCol() {
            var r = false;
            foreach (var c in Colums) {
                if (c.RegionType == ColRegionTypeEnum.Text) {
                    r = true;
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// Columns at either end add 1 and inner columns add 2. A row whose only column is an image
        /// or emoji gives 1 - 1 = 0. Examples: [Image, Text, Emoji] gives 1 + 1 = 2, and [Text,
        /// Image, Text] also gives 2.
        /// </summary>
        internal int CalcImageAndEmojiColCount() {
            var r = 0;
            for (int column = 0; column < Colums.Length; column++) {
                var c = Colums[column];
                if (c.RegionType == ColRegionTypeEnum.Emoji
                    || c.RegionType == ColRegionTypeEnum.Image) {
                    if (column == 0 || column == Colums.Length - 1) {
                        r++;
                    } else {
                        r += 2;
                    }
                }
            }
            if (Colums.Length == 1 && r > 0) r--;
            return r;
        }

        /// <summary>
        /// Returns total text area divided by total text width, which is the width-weighted mean
        /// height, using integer division. Widths 10 and 30 with heights 8 and 12 give 440 / 40 =
        /// 11. With no text column it returns -1 and sets width to 0.
        /// </summary>
        internal int CalcTextColMeanArea(out int width) {
            var area = 0;
            width = 0;
            foreach (var c in Colums) {
                if (c.RegionType != ColRegionTypeEnum.Text) continue;
                area += c.TightRegion.Region.Width * c.TightRegion.Region.Height;
                width += c.TightRegion.Region.Width;
            }
            return (width == 0) ? -1 : area / width;
        }
    }
}
