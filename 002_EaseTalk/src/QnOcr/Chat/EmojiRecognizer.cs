/*
 * Decides whether a tightly bounded column region of a chat screenshot is an emoji, and which
 * library emoji it is. The region must first pass a size check, and the library is then narrowed
 * to emojis of similar aspect ratio. Next the region is cropped into a 64-pixel square with its
 * background turned black, built into a pyramid and scored against those candidates, and accepted
 * only above a similarity threshold. RecognizeAndRecordStat does the same work but also records
 * the timing and scores in static state. PrintStatResult summarizes that state in a message box
 * and then clears it.
 */
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace EaseTalk.QnOcr.Chat
{
    internal static class EmojiRecognizer
    {
        /// <summary>
        /// Edge length, in unscaled pixels, of the square image handed to the pyramid builder;
        /// scaled by the screen magnification when cropping.
        /// </summary>
        const int EdgeLenOfEmoji = 64;
        /// <summary>
        /// The best match must score strictly above this value, so a score of exactly 0.88 is
        /// rejected.
        /// </summary>
        const double MinSimilarity = 0.88;
        const double MaxAspectRatioDiff = 0.08; // 最大8%的长宽比误差

        /// <summary>
        /// 识别消息行
        /// </summary>
        /// <param name="ccr"></param>
        /// <param name="dataHelper"></param>
        /// <param name="bgColor"></param>
        /// <param name="maxSimilar"></param>
        /// <returns></returns>
        public static EmojiItem Recognize(ChatColRegion ccr, RgbBitmapDataHelper dataHelper,
            Color bgColor, out double maxSimilar)
        {
            EmojiItem ret = null;
            maxSimilar = 0;
            // Only the tight region's size is used for both the size check and the aspect-ratio
            // filter.
            ImageRegion region = ccr.TightRegion.Region;
            if (EmojiSizeArbiter.xCertainCandidate(region.Width, region.Height))
            {
                Bitmap emojiImage = GetEmojiImage(ccr, dataHelper, bgColor);
                if (emojiImage != null)
                {
                    List<EmojiItem> matchEmojis = GetEmojisWithSameAspectRatio(region.Width, region.Height);
                    if (matchEmojis.Count > 0)
                    {
                        Emoji64x64Pyramid inputPyramid = Emoji64x64PyramidHelper.Create(emojiImage);
                        double maxSimilarity;
                        double secondSimilarity;
                        var mostMatchEm = EmojiPyramidMatcher.xMatch(matchEmojis, inputPyramid,
                            out maxSimilarity, out secondSimilarity);
                        // maxSimilar reports the best score even when it falls below the threshold
                        // and null is returned. It stays 0 when no matching was attempted.
                        maxSimilar = maxSimilarity;
                        ret = maxSimilarity > MinSimilarity ? mostMatchEm : null;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns every library emoji whose width/height ratio differs from the region's by
        /// strictly less than MaxAspectRatioDiff. An empty list means no matching is attempted.
        /// </summary>
        private static List<EmojiItem> GetEmojisWithSameAspectRatio(int width, int height)
        {
            var ret = new List<EmojiItem>();
            var ar = width * 1.0 / height;
            foreach (var item in EmojiLib.AllEmoji)
            {
                double ar2 = item.WidthDivHeight();
                // For a 60x64 region, ar is 0.9375; a square emoji (1.0) differs by 0.0625 < 0.08
                // and is kept, while one at 0.85 differs by 0.0875 and is dropped.
                double diff = Math.Abs(ar - ar2);
                if (diff < MaxAspectRatioDiff) ret.Add(item);
            }
            return ret;
        }

        /// <summary>
        /// Counts recorded calls since the last PrintStatResult; added to startIndex to give each
        /// recorded result its expected target index.
        /// </summary>
        static int _callCount = 0;
        /// <summary>
        /// Filled by RecognizeAndRecordStat and read, then replaced with an empty list, by
        /// PrintStatResult.
        /// </summary>
        static List<EmojiRecogResult> _recogResults = new List<EmojiRecogResult>();

        /// <summary>
        /// Crops a window of 64 times the screen magnification around the region, centred on it,
        /// and recolours the background to black. Returns null when the region is larger than that
        /// window or when any step throws.
        /// </summary>
        private static Bitmap GetEmojiImage(ChatColRegion ccr, RgbBitmapDataHelper dataHelper, Color bgColor)
        {
            Bitmap ret = null;
            try
            {
                ImageRegion region = ccr.TightRegion.Region;
                int newWidth = (int)(EdgeLenOfEmoji * ComputerInfo.XMagnify);
                int newHeight = (int)(EdgeLenOfEmoji * ComputerInfo.YMagnify);
                // With magnification 1, newHeight is 64. A height of 50 gives top 7 and bottom 7;
                // a height of 51 gives top 6 and bottom 7, so an odd remainder goes to the bottom
                // (or right) margin.
                int tbMargin = (newHeight - region.Height) / 2;
                int bMargin = newHeight - tbMargin - region.Height;
                if (tbMargin < 0) ErenLib.Log.Error($"上下都加边距，但上边距{tbMargin}小于0");
                if (bMargin < 0) ErenLib.Log.Error($"上下都加边距，但下边距{bMargin}小于0");

                int lrMargin = (newWidth - region.Width) / 2;
                int rMargin = newWidth - lrMargin - region.Width;
                if (lrMargin < 0) ErenLib.Log.Error($"上下都加边距，但左边距{lrMargin}小于0");
                if (rMargin < 0) ErenLib.Log.Error($"上下都加边距，但右边距{rMargin}小于0");
                // A region larger than the window in either direction makes a margin negative; no
                // crop happens then and null is returned.
                if (tbMargin >= 0 && bMargin >= 0 && lrMargin >= 0 && rMargin >= 0)
                {
                    var targetRegion = new ImageRegion(
                        region.RowStart - tbMargin,
                        region.RowEnd + bMargin,
                        region.ColumnStart - lrMargin,
                        region.ColumnEnd + rMargin);

                    ret = dataHelper.Crop(targetRegion, bgColor);
                    var black = Color.FromArgb(0, 0, 0);
                    // Every input reaches the matcher with its chat background replaced by black.
                    ImageHelper.ReplaceColor(ret, bgColor, black);
                    // At magnification 1 the crop is already EdgeLenOfEmoji on each side.
                    // Otherwise, for example at 1.5, a 96x96 crop is scaled down to 64x64.
                    if (ComputerInfo.XMagnify != 1 || ComputerInfo.YMagnify != 1)
                    {
                        ret = ImageHelper.ResizeImage(ret, EdgeLenOfEmoji, EdgeLenOfEmoji);
                    }
                }
                else
                {
                    string errmsg = $"上下边距{tbMargin}、{bMargin}, 左右边距{lrMargin}、{rMargin}";
                    errmsg += $", EmojiColumnRegion={ErenLib.Util.SerializeNoTypeName(ccr)}";
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
            return ret;
        }

        /// <summary>
        /// Loads four fixed screenshot files, runs the chat record analyzer on each, then reports
        /// whatever statistics have been collected.
        /// </summary>
        public static void RecognizeOfflineImages()
        {
            var filename = "5x5_2p6s_nothing_left.png";
            var b0 = new Bitmap($@"E:\SVN\Chat_Record\7行Emoji_表情_盾-CC-奖牌\{filename}");
            var b1 = new Bitmap($@"E:\SVN\Chat_Record\7行Emoji_表情_盾-CC-奖牌\5x5_2p1s_nothing_left.png");
            var b2 = new Bitmap($@"E:\SVN\Chat_Record\7行Emoji_表情_盾-CC-奖牌\5x5_2p2s_found_relation2_6_3.png");
            var b3 = new Bitmap($@"E:\SVN\Chat_Record\7行Emoji_表情_盾-CC-奖牌\5x5_2p3s_found_relation2_6_2.png");
            var r0 = ChatRecordImageAnalyzer.Analyze(b0);
            var r1 = ChatRecordImageAnalyzer.Analyze(b1);
            var r2 = ChatRecordImageAnalyzer.Analyze(b2);
            var r3 = ChatRecordImageAnalyzer.Analyze(b3);

            PrintStatResult();
        }

        /// <summary>
        /// Draws each emoji column onto the analyzed image: blue for the column minus its top and
        /// bottom margins, red for the full column region. Logs the recognized texts, joined by "、"
        /// within a row and with " / " after each row, and then saves the image.
        /// </summary>
        private static void SaveRecognizedEmojis(ChatRegionAnalyzeResult chatRegionAnalyzeResult)
        {
            ImageHelper.DoWithDataHelper(chatRegionAnalyzeResult.Image, (DataHelper) =>
            {
                string info = "";
                foreach (var rowRegion in chatRegionAnalyzeResult.RowRegions)
                {
                    foreach (var colRegion in rowRegion.DetailColumns)
                    {
                        if (colRegion.RegionType == ColRegionTypeEnum.Emoji)
                        {
                            info += $"、{colRegion.OcrResult.Text}";
                            DataHelper.DrawRegion(new ImageRegion(colRegion.ColRegion.RowStart + colRegion.TopMargin, colRegion.ColRegion.RowEnd - colRegion.BottomMargin, colRegion.ColRegion.ColumnStart, colRegion.ColRegion.ColumnEnd), Color.Blue);
                            DataHelper.DrawRegion(colRegion.ColRegion, Color.Red);
                        }
                    }
                    info += " / ";
                }
                ErenLib.Log.Info(info);
            });

            ImageHelper.SaveImage(chatRegionAnalyzeResult.Image, null);
        }

        /// <summary>
        /// Needs at least one recorded result, and at least one correct result (RecogIndex equal to
        /// TargetIndex), since LINQ Max, Min and Average throw on an empty sequence. A rejected
        /// match counts as wrong because its RecogIndex is -1.
        /// </summary>
        public static void PrintStatResult()
        {
            // Accuracy is the share of records whose recognized index equals the expected index;
            // details lists each mismatch as target/recognized.
            var rightT = _recogResults.Count(x => x.RecogIndex == x.TargetIndex);
            var rate = rightT * 1.0 / _recogResults.Count;
            string details = _recogResults.Where(x => x.RecogIndex != x.TargetIndex)
                .Select(y => $"T={y.TargetIndex}, R={y.RecogIndex}").xToString("、", true);
            double maxElapse2 = _recogResults.Max(x => x.RecogTimeMs);
            // Every result tied for the slowest time is excluded. If all times are equal, the
            // slowest time itself is used.
            double maxElapse = _recogResults.Where(x => x.RecogTimeMs < maxElapse2).Select(x => x.RecogTimeMs).DefaultIfEmpty(maxElapse2).Max();
            double minElapse = _recogResults.Min(x => x.RecogTimeMs);
            // Like maxElapse, the average leaves out every result tied for the slowest time,
            // unless all times are equal.
            double avgElapse = _recogResults.Where(x => x.RecogTimeMs < maxElapse2).Select(x => x.RecogTimeMs).DefaultIfEmpty(maxElapse2).Average();
            double maxSimi = _recogResults.Max(x => x.Similarity);
            double minSimi = _recogResults.Min(x => x.Similarity);
            double avgSimi = _recogResults.Average(x => x.Similarity);
            double maxSecondSimi = _recogResults.Max(x => x.SecondSimilarity);
            double minSecondSimi = _recogResults.Min(x => x.SecondSimilarity);
            double avgSecondSimi = _recogResults.Average(x => x.SecondSimilarity);
            // The shape-difference statistics cover only correct results, whose ShapeDiff is a
            // real value rather than the -1 stored for rejections.
            double topRightMaxShapeDiff = _recogResults.Where(x => x.RecogIndex == x.TargetIndex).Max(x => x.ShapeDiff);
            double topRightMinShapeDiff = _recogResults.Where(x => x.RecogIndex == x.TargetIndex).Min(x => x.ShapeDiff);
            double topRightAvgShapeDiff = _recogResults.Where(x => x.RecogIndex == x.TargetIndex).Average(x => x.ShapeDiff);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"rate={rate}");
            sb.AppendLine("details:" + details);
            sb.AppendLine($"MaxElapse={maxElapse}");
            sb.AppendLine($"MinElapse={minElapse}");
            sb.AppendLine($"AvgElapse={avgElapse}");
            sb.AppendLine($"MaxSimi={maxSimi}");
            sb.AppendLine($"MinSimi={minSimi}");
            sb.AppendLine($"AvgSimi={avgSimi}");
            sb.AppendLine($"MaxSecondSimi={maxSecondSimi}");
            sb.AppendLine($"MinSecondSimi={minSecondSimi}");
            sb.AppendLine($"AvgSecondSimi={avgSecondSimi}");
            sb.AppendLine($"topRightMaxSimi={topRightMaxShapeDiff}");
            sb.AppendLine($"topRightMinSimi={topRightMinShapeDiff}");
            sb.AppendLine($"topRightAvgSimi={topRightAvgShapeDiff}");
            MessageBox.Show(sb.ToString());
            // Clearing both the counter and the list starts the next batch with target indexes
            // from startIndex again.
            _callCount = 0;
            _recogResults = new List<EmojiRecogResult>();
        }

        /// <summary>
        /// Unlike Recognize, the aspect filter runs before cropping, and maxSimilar is -1 rather
        /// than 0 when no matching happens. Only calls that reach matching are recorded and advance
        /// _callCount.
        /// </summary>
        public static EmojiItem RecognizeAndRecordStat(ChatColRegion ccr, RgbBitmapDataHelper dataHelper,
            Color bgColor, int startIndex, out double maxSimilar)
        {
            EmojiItem ret = null;
            maxSimilar = -1;
            ImageRegion region = ccr.TightRegion.Region;
            if (EmojiSizeArbiter.xCertainCandidate(region.Width, region.Height))
            {
                List<EmojiItem> matchEmojis = GetEmojisWithSameAspectRatio(region.Width, region.Height);
                if (matchEmojis.Count > 0)
                {
                    // The measured time covers cropping, pyramid building and matching, but not
                    // the size check or the aspect-ratio filter.
                    DateTime startTime = DateTime.Now;
                    Bitmap emojiImage = GetEmojiImage(ccr, dataHelper, bgColor);
                    if (emojiImage != null)
                    {
                        Emoji64x64Pyramid inputPyramid = Emoji64x64PyramidHelper.Create(emojiImage);
                        double maxSimilarity;
                        double secondSimilarity;
                        var mostMatchEm = EmojiPyramidMatcher.xMatch(matchEmojis, inputPyramid,
                            out maxSimilarity, out secondSimilarity);
                        maxSimilar = maxSimilarity;
                        // The gap between the region's aspect ratio and the chosen emoji's; this
                        // is below MaxAspectRatioDiff whenever the chosen emoji comes from the
                        // filtered list.
                        double shapeDiff = Math.Abs(region.Width * 1.0 / region.Height - mostMatchEm.WidthDivHeight());
                        ret = maxSimilarity > MinSimilarity ? mostMatchEm : null;
                        double elapseMs = startTime.xElapse().TotalMilliseconds;
                        int targetIndex = startIndex + _callCount++;
                        var result = new EmojiRecogResult();
                        // A rejected match is stored with -1 for its index, similarity, second
                        // similarity and shape difference. The caller's maxSimilar still receives
                        // the real score.
                        if (ret == null)
                        {
                            result.RecogIndex = -1;
                            result.RecogTimeMs = elapseMs;
                            result.Similarity = -1;
                            result.SecondSimilarity = -1;
                            result.TargetIndex = targetIndex;
                            result.ShapeDiff = -1;
                        }
                        else
                        {
                            result.RecogIndex = mostMatchEm.Index;
                            result.RecogTimeMs = elapseMs;
                            result.Similarity = maxSimilarity;
                            result.SecondSimilarity = secondSimilarity;
                            result.TargetIndex = targetIndex;
                            result.ShapeDiff = shapeDiff;
                        }
                        _recogResults.Add(result);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// One recorded attempt: the expected index, the recognized index (or -1), elapsed
        /// milliseconds, the best and second-best similarity, and the aspect-ratio gap.
        /// </summary>
        private class EmojiRecogResult
        {
            public int TargetIndex;
            public int RecogIndex;
            public double RecogTimeMs;
            public double Similarity;
            public double SecondSimilarity;
            public double ShapeDiff;
        }
    }
}
