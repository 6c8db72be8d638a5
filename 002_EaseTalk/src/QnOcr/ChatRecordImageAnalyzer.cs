/*
 * Splits a chat window screenshot into text lines and, within each line, into column segments, and
 * reads the state of a vertical scroll bar along its right edge. The public Analyze rejects null,
 * wrongly sized and near-black images, then takes a background colour from the top-left corner and
 * builds one SumArray against it that every later step queries. Page margins are found in a fixed
 * order: bottom first, then left, then right, whose outermost columns give the scroll bar width.
 * Row bands come from non-background rows between those margins; they are trimmed, merged and
 * sometimes split, and each line's segments are found and then merged into text runs. Exceptions
 * inside row analysis and scroll bar parsing are caught and logged, leaving partial or default
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using ErenLib;
using ErenLib.Extensions;
using EaseTalk.QnOcr.Chat;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// 聊天记录图片分析
    /// </summary>
    internal class ChatRecordImageAnalyzer
    {
        /// <summary>
        /// Used twice: the right-margin scan always passes over at least this many outer columns,
        /// and a scroll bar is only parsed when the measured strip is wider than this.
        /// </summary>
        const int MinScrollWidth = 4; //滚动条最小宽度

        /// <summary>
        /// Cheap checks run first, in the order null, size and near-black, so the pixel helper is
        /// only opened for an image that can be analysed. The null case leaves Image unset; the
        /// other results carry the image.
        /// </summary>
        public static ChatRegionAnalyzeResult Analyze(Bitmap image)
        {
            ChatRegionAnalyzeResult rt;

            {

                rt = null;
                if (image == null)
                {
                    rt = new ChatRegionAnalyzeResult()
                    {
                        ImageType = ChatRegionAnalyzeResult.ImageTypeEnum.Abnormal,
                        AbnormalReason = ChatRegionAnalyzeResult.AbnormalReasonEnum.Null
                    };
                    return rt;
                }

                // Width and height must each lie between 100 and 10000 inclusive; anything else is
                // reported as an abnormal size.
                if (!(image.Width >= 100 && image.Height >= 100 && image.Width <= 10000) || image.Height > 10000)
                {
                    rt = new ChatRegionAnalyzeResult()
                    {
                        Image = image,
                        ImageType = ChatRegionAnalyzeResult.ImageTypeEnum.Abnormal,
                        AbnormalReason = ChatRegionAnalyzeResult.AbnormalReasonEnum.AbnormalImageSize
                    };
                    return rt;
                }
                if (ImageHelper.GetSum(image) < 24)// 全黑
                {
                    rt = new ChatRegionAnalyzeResult()
                    {
                        Image = image,
                        ImageType = ChatRegionAnalyzeResult.ImageTypeEnum.AllBlack
                    };
                    return rt;
                }

                // The result is set inside the callback and only read after DoWithDataHelper
                // returns.
                ImageHelper.DoWithDataHelper(image, (dataHelper) =>
                {
                    rt = Analyze(dataHelper, image);
                });


                return rt;
            }

        }

        /// <summary>
        /// The margin steps depend on each other: the left and right margins ignore the bottom
        /// margin rows, and the right margin scan stops at the left margin, so the call order here
        /// cannot be changed.
        /// </summary>
        private static ChatRegionAnalyzeResult Analyze(RgbBitmapDataHelper dataHelper, Bitmap image)
        {
            ChatRegionAnalyzeResult rt = null;

            Color bgPixel = GetBackgroundColor(dataHelper);

            SumArray bgPixelSumArr = SumArray.GetSumArray(dataHelper, bgPixel);
            int bottomMargin = GetBottomMargin(bgPixelSumArr);
            int leftMargin = GetLeftMargin(bgPixelSumArr, bottomMargin);
            // A left margin within 5 columns of the full width means almost every column matched
            // the background, so the page is reported as empty, or all black when the background
            // itself is black.
            if (leftMargin >= dataHelper.Width - 5)
            {
                rt = new ChatRegionAnalyzeResult()
                {
                    BackColor = bgPixel,
                    Image = image,
                    ImageType = bgPixel.Equals(Color.Black) ? ChatRegionAnalyzeResult.ImageTypeEnum.AllBlack : ChatRegionAnalyzeResult.ImageTypeEnum.Empty
                };
                return rt;
            }

            // A left margin of zero means the very first column is not background, so the sampled
            // corner colour is not taken as a valid background.
            if (leftMargin == 0)
            {
                rt = new ChatRegionAnalyzeResult()
                {
                    Image = image,
                    ImageType = ChatRegionAnalyzeResult.ImageTypeEnum.Abnormal,
                    AbnormalReason = ChatRegionAnalyzeResult.AbnormalReasonEnum.AbnormalColor
                };
                return rt;
            }

            int rightMargin;
            int scrollWidth;
            // Throws when no content column is found right of the left margin; that exception is
            // not caught in this class and leaves Analyze.
            rightMargin = GetRightMargin(bgPixelSumArr, bottomMargin, leftMargin, out scrollWidth);
            List<ChatRowRegion> rowRegions = AnalyzeRowRegions(dataHelper, bgPixel, leftMargin, rightMargin, bgPixelSumArr);


            rt = new ChatRegionAnalyzeResult()
            {
                Image = image,
                RowRegions = rowRegions,
                BackColor = bgPixel,
                ImageType = ChatRegionAnalyzeResult.ImageTypeEnum.Normal,
                ScrollBarInfo = ParseScrollBarStatus(dataHelper, scrollWidth, bottomMargin)
            };


            return rt;
        }

        /// <summary>
        /// Only a strip wider than MinScrollWidth is examined. Inside the try, any exception is
        /// logged and the status is returned with whatever fields were already set.
        /// </summary>
        private static ChatRegionAnalyzeResult.ScrollBarStatus ParseScrollBarStatus(RgbBitmapDataHelper dataHelper, int scrollWidth, int bottomMargin)
        {
            ChatRegionAnalyzeResult.ScrollBarStatus rt = new ChatRegionAnalyzeResult.ScrollBarStatus();

            if (scrollWidth <= MinScrollWidth)
            {
                rt.HasScrollBar = false;
                return rt;
            }

            try
            {

                // Samples a single column about half the strip width in from the right edge, so it
                // falls inside the strip rather than at its border.
                int widthOffet = scrollWidth / 2;
                int widthStart = dataHelper.Width - widthOffet;
                // Despite its name, this is a row index: the last row above the bottom margin.
                int widthEnd = dataHelper.Height - bottomMargin - 1;

                //扫描右边区域，以亮度计算阈值
                int rowCount = widthEnd;
                ImageRegion region = new ImageRegion(0, rowCount, widthStart, widthStart);

                int sum = 0;
                dataHelper.GetColor(region, (r, g, b) => { sum += r; });

                // The threshold is the mean red value of the sampled column, rounded up; rows
                // darker than that mean are taken as scroll bar pixels.
                byte threshold = (byte)Math.Ceiling(sum * 1.0 / region.Height);

                // One flag per row from 0 to the last row above the bottom margin, filled in the
                // same order the second GetColor pass visits the pixels.
                bool[] barr = new bool[widthEnd + 1];

                int i = 0;
                dataHelper.GetColor(region, (r, g, b) =>
                {
                    barr[i++] = r < threshold;//小于阈值的地方认为是滚动条
                });
                List<StartAndEndIndex> ranges = RangeOfBool.FindRange_True(barr);

                int scrollIndex = MatchScrollIndex(ranges);

                // The block is accepted only when a dark run exists both before and after it,
                // since the top and bottom spaces are measured as the gaps to those neighbouring
                // runs.
                if (ranges != null && scrollIndex > 0 && scrollIndex < ranges.Count - 1)
                {
                    rt.HasScrollBar = true;
                    // Gap between runs, for example a block ending at row 300 and the next run
                    // starting at row 420 gives 420 - 300 - 1 = 119 rows of space below.
                    rt.ScrollBarBottomSpace = ranges[scrollIndex + 1].StartIndex - ranges[scrollIndex].EndIndex - 1;
                    rt.ScrollBarHeight = dataHelper.Height;
                    rt.ScrollBarNetHeight = widthEnd + 1;
                    rt.ScrollBarTopSpace = scrollIndex > 0 ? ranges[scrollIndex].StartIndex - ranges[scrollIndex - 1].EndIndex - 1 : -2;
                    rt.ScrollBlockHeight = ranges[scrollIndex].EndIndex - ranges[scrollIndex].StartIndex + 1;
                }


            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }




            return rt;
        }

        /// <summary>
        /// Returns the index of the first dark run that ends after row 20, or -1 when there is
        /// none; runs lying wholly in the top 21 rows are passed over.
        /// </summary>
        private static int MatchScrollIndex(List<StartAndEndIndex> ranges)
        {
            int rt = -1;
            for (int i = 0; i < ranges.Count; i++)
            {
                if (ranges[i].EndIndex > 20)
                {
                    rt = i;
                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Scans columns from the right. The first loop skips at least MinScrollWidth columns, then
        /// stops at the first background column; the columns passed over become scrollWidth. The
        /// second loop counts background columns further left until content appears. Example on a
        /// 500-wide image: columns 490-499 are a bar, 470-489 background, 469 content. The first
        /// loop breaks at column 489 with scrollWidth 10 and rt 1; the second loop adds 488 down to
        /// 470 for rt 20 and stops at 469, returning 30, so content ends at column 499 - 30 = 469.
        /// </summary>
        private static int GetRightMargin(SumArray bgPixelSumArr, int bottomMargin, int leftMargin, out int scrollWidth)
        {
            scrollWidth = 0;
            int rt = 0;

            int rowEnd = bgPixelSumArr.Rows - bottomMargin - 1;

            int colIndex = bgPixelSumArr.Columns;

            for (; colIndex > leftMargin; scrollWidth++)
            {
                colIndex--;
                if (ScrollBarCheck(bgPixelSumArr, colIndex, rowEnd) && scrollWidth >= MinScrollWidth)
                {
                    // Counts the column that ended the first loop, since it is already known to be
                    // background.
                    rt++;
                    break;
                }
            }
            while (colIndex > leftMargin)
            {
                colIndex--;
                if (ScrollBarCheck(bgPixelSumArr, colIndex, rowEnd))//为背景色
                {
                    rt++;
                }
                else
                {
                    break;
                }
            }


            // Reaching the left margin means no content column was found. The exception leaves
            // Analyze; QnChatOcrManager.Loop catches and logs it.
            if (colIndex <= leftMargin)
                throw new Exception("");

            return rt + scrollWidth;
        }

        /// <summary>
        /// A column counts as background when at most about six of its rows from 0 to rowEnd differ
        /// from the background. For example, with rowEnd 99 the column spans 100 rows and needs at
        /// least 94 matches.
        /// </summary>
        private static bool ScrollBarCheck(SumArray sumArr, int col, int rowEnd)
        {
            return sumArr.GetVerticalCount(col, 0, rowEnd) >= rowEnd - 5;
        }

        /// <summary>
        /// Counts leading background columns from the left and stops at the first content column,
        /// so a single non-background column ends the margin.
        /// </summary>
        private static int GetLeftMargin(SumArray bgPixelSumArr, int bottomMargin)
        {
            int rt = 0;

            int rowEnd = bgPixelSumArr.Rows - bottomMargin - 1;

            for (int col = 0; col < bgPixelSumArr.Columns; col++)
            {
                if (ScrollBarCheck(bgPixelSumArr, col, rowEnd))
                {
                    rt++;
                }
                else
                {
                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Counts rows upward from the bottom until it reaches a row whose three leftmost pixels
        /// all match the background; only those three columns are tested, not the full width.
        /// </summary>
        private static int GetBottomMargin(SumArray bgPixelSumArr)
        {
            int rt = 0;
            for (int row = bgPixelSumArr.Rows - 1; row >= 0; row--)
            {
                if (bgPixelSumArr.GetHorizontalCount(row, 0, 2) != 3)
                {
                    rt++;
                }
                else
                {
                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Takes the most common colour in the top-left block of at most 12 rows by 4 columns,
        /// clipped to the image size.
        /// </summary>
        private static Color GetBackgroundColor(RgbBitmapDataHelper dataHelper)
        {
            int height = Math.Min(12, dataHelper.Height);
            int width = Math.Min(4, dataHelper.Width);

            int count;
            Color rt = dataHelper.GetMostCommonColor(0, height - 1, 0, width - 1, out count);

            Util.Assert(count * 1.0 / height * width > 0.5);

            return rt;
        }

        /// <summary>
        /// Pipeline for each band: find content rows, remove bands at the image edges, absorb thin
        /// bands into neighbours, narrow each band to its own content columns, maybe split it in
        /// two, then find and merge its columns. RowOrder counts output lines, not bands. If an
        /// exception is caught, the lines added before it are still returned, and the final
        /// renumbering is skipped.
        /// </summary>
        private static List<ChatRowRegion> AnalyzeRowRegions(RgbBitmapDataHelper dataHelper, Color bgPixel, int leftMargin, int rightMargin, SumArray bgPixelSumArr)
        {
            List<ChatRowRegion> rtlist = new List<ChatRowRegion>();

            try
            {

                bool[] rowArr = IsBackgroundRow(bgPixelSumArr, leftMargin, rightMargin);

                // False runs are rows holding content between the page margins, so each range is
                // one candidate text band.
                List<StartAndEndIndex> rows = RangeOfBool.FindRange_False(rowArr);


                // Edge removal runs before merging, so a band cut off at the top or bottom cannot
                // be merged into a complete neighbouring band.
                EliminateRows(rows, rowArr.Length);
                EliminateRowsHasSamllGap(rows);

                for (int i = 0, articleOrder = 0; i < rows.Count; i++)
                {
                    StartAndEndIndex r = rows[i];

                    //求列的范围
                    int leftMarginInRow = GetLeftMarginInRow(r, leftMargin, rightMargin, bgPixelSumArr);
                    int rightMarginInRow = GetRightMarginInRow(r, leftMargin, leftMarginInRow, rightMargin, bgPixelSumArr);

                    // The in-row margins are offsets inside the page margins, so both sides add
                    // the page margin and the band's own margin; the right edge is converted from
                    // a margin back to a column index.
                    ImageRegion rowRegion = new ImageRegion(r.StartIndex, r.EndIndex, leftMargin + leftMarginInRow, dataHelper.Width - rightMargin - rightMarginInRow - 1);


                    List<ChatRowRegion> lines = RowRegionConverter(rowRegion, bgPixelSumArr);

                    for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
                    {
                        ChatRowRegion line = lines[lineIndex];
                        line.BackgroundColor = bgPixel;
                        line.RightMarginToPageContentRightBoder = rightMarginInRow;
                        line.RowOrder = articleOrder++;

                        line.DetailColumns = AnalyzeColRegion(line, dataHelper, bgPixelSumArr, bgPixel);

                        // Colums holds merged copies while DetailColumns keeps the raw segments,
                        // so later changes to one array's OrderInTheLine do not alter the other.
                        line.Colums = MergeTextRegion(line.DetailColumns, dataHelper, bgPixel, bgPixelSumArr).ToArray();

                        rtlist.Add(line);
                    }

                }

                EnsureRowIndexAndColIndexOk(rtlist);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return rtlist;
        }

        /// <summary>
        /// Only bands at least 100 rows tall and more than 30 columns wide are tried for splitting;
        /// anything else, or a band that fails the split test, becomes one line covering the whole
        /// region.
        /// </summary>
        private static List<ChatRowRegion> RowRegionConverter(ImageRegion region, SumArray sumArr)
        {
            List<ChatRowRegion> rt = null;
            if (!(region.Height >= 100 && region.Width > 30 && CheckAndSplitRegion(region, sumArr, out rt)))
            {
                rt = new List<ChatRowRegion>() { new ChatRowRegion() { RowRegion = region } };
            }

            return rt;

        }

        /// <summary>
        /// Skips the first 30 columns of the band and finds content rows in the rest. The split
        /// happens only when exactly two sub-bands remain and the second is more than five times as
        /// long, using integer division: lengths 20 and 120 give 6 and split, while 20 and 119 give
        /// 5 and do not. The sub-band indexes are relative to the band, so RowStart is added back,
        /// and the pieces keep the band's full column range.
        /// </summary>
        private static bool CheckAndSplitRegion(ImageRegion region, SumArray sa, out List<ChatRowRegion> rt)
        {
            rt = null;
            bool rt2 = false;

            ImageRegion region2 = new ImageRegion(region.RowStart, region.RowEnd, region.ColumnStart + 30, region.ColumnEnd);
            bool[] rowArr2 = sa.IsBackgroundRow(region2);

            List<StartAndEndIndex> rows2 = RangeOfBool.FindRange_False(rowArr2);

            EliminateRowsHasSamllGap(rows2);
            if (rows2.Count == 2 && rows2[1].Length / rows2[0].Length > 5)
            {
                rt2 = true;
                rt = new List<ChatRowRegion>();
                for (int i = 0; i < rows2.Count; i++)
                {
                    StartAndEndIndex rc = rows2[i];
                    ImageRegion row = new ImageRegion(region.RowStart + rc.StartIndex, region.RowStart + rc.EndIndex, region.ColumnStart, region.ColumnEnd);
                    rt.Add(new ChatRowRegion() { RowRegion = row });
                }
            }



            return rt2;
        }

        /// <summary>
        /// Logs any line whose RowOrder differs from its list position, then overwrites it with
        /// that position and renumbers both column arrays from zero.
        /// </summary>
        private static void EnsureRowIndexAndColIndexOk(List<ChatRowRegion> rtlist)
        {
            for (int i = 0; i < rtlist.Count; i++)
            {
                if (rtlist[i].RowOrder != i)
                {
                    Log.Error($"打印文章的某行的索引 {rtlist[i].RowOrder}, 与期行号 {i}不符");
                }

                rtlist[i].RowOrder = i;
                CorrectColIndex(rtlist[i]);
            }
        }

        private static void CorrectColIndex(ChatRowRegion region)
        {
            for (int i = 0; i < region.Colums.Length; i++)
            {
                region.Colums[i].OrderInTheLine = i;
            }

            for (int i = 0; i < region.DetailColumns.Length; i++)
            {
                region.DetailColumns[i].OrderInTheLine = i;
            }
        }

        /// <summary>
        /// Non-text columns are copied through one by one. Each text column starts a group that
        /// takes following text columns while they pass CheckColRegion, and the group becomes one
        /// column. orderInTheLine advances once per output column, not once per input column.
        /// </summary>
        private static List<ChatColRegion> MergeTextRegion(ChatColRegion[] cols, RgbBitmapDataHelper dataHelper, Color bgcolor, SumArray sumArr)
        {
            List<ChatColRegion> rtlist = new List<ChatColRegion>();
            int idx = 0;
            int orderInTheLine = 0;

            while (idx < cols.Length)
            {
                if (cols[idx].RegionType == ColRegionTypeEnum.Text)
                {
                    // The first text column is always taken, so idx always advances and the loop
                    // ends.
                    List<ChatColRegion> segs = GetNextColsThatCanbeMergeIntoText(cols, ref idx, dataHelper, bgcolor);

                    if (segs.Count > 0)
                    {
                        ChatColRegion textCol = MergeToOnColRegion(segs, orderInTheLine, sumArr);
                        rtlist.Add(textCol);
                    }

                }
                else
                {
                    ChatColRegion iconCol = cols[idx].MemberwiseClone2();
                    iconCol.OrderInTheLine = orderInTheLine;
                    rtlist.Add(iconCol);

                    idx++;
                }

                orderInTheLine++;
            }

            return rtlist;
        }

        /// <summary>
        /// A single segment is copied and its sums are rebuilt; several segments are replaced by
        /// one region spanning from the first start column to the last end column, keeping the
        /// first segment's rows.
        /// </summary>
        private static ChatColRegion MergeToOnColRegion(List<ChatColRegion> regions, int indexinTheLine, SumArray sa)
        {
            ChatColRegion textCol;
            if (regions.Count == 1)
            {
                // This is a copy of the object held in DetailColumns, so its OrderInTheLine is
                // kept apart from the one in DetailColumns.
                textCol = regions[0].MemberwiseClone2();
                textCol.OrderInTheLine = indexinTheLine;

                textCol.TightRegion.InitSums(sa);//这一步很重要。经发现会有两头被裁掉的情况。
            }
            else
            {
                int colStart = regions[0].ColRegion.ColumnStart;
                int colEnd = regions[regions.Count - 1].ColRegion.ColumnEnd;
                int rowStart = regions[0].ColRegion.RowStart;
                int rowEnd = regions[0].ColRegion.RowEnd;

                // The merged margins are the smallest top and bottom margins across the parts, so
                // the merged text is no tighter than its tallest part.
                int topMargin = regions[0].TopMargin;
                int bottomMargin = regions[0].BottomMargin;

                Dictionary<Color, int> colorDict = new Dictionary<Color, int>();
                colorDict[regions[0].DarkMostColorExcepBackColor] = 1;


                for (int i = 1; i < regions.Count; i++)
                {
                    int a = regions[i].TopMargin;
                    int b = regions[i].BottomMargin;
                    if (a < topMargin)
                        topMargin = a;
                    if (b < bottomMargin)
                        bottomMargin = b;

                    Color color = regions[i].DarkMostColorExcepBackColor;
                    if (colorDict.ContainsKey(color))
                    {
                        colorDict[color]++;
                    }
                    else
                    {
                        colorDict[color] = 1;
                    }
                }

                Color mostCommonColor = regions[0].DarkMostColorExcepBackColor;
                // Starting from int.MinValue lets the first dictionary entry always win once, and
                // the strict comparison keeps an earlier colour when a later one only ties its
                // count.
                int mostCount = int.MinValue;
                foreach (var kp in colorDict)
                {
                    if (kp.Value > mostCount)
                    {
                        mostCount = kp.Value;
                        mostCommonColor = kp.Key;
                    }
                }




                textCol = new ChatColRegion(indexinTheLine, regions[0].ParentRow, new ImageRegion(rowStart, rowEnd, colStart, colEnd), topMargin, bottomMargin, ColRegionTypeEnum.Text, mostCommonColor, sa);

            }
            return textCol;
        }

        /// <summary>
        /// First moves idx past non-text columns, then collects a run of text columns: the first
        /// one without a check, each later one only if CheckColRegion accepts it. idx is left on
        /// the first column not taken.
        /// </summary>
        private static List<ChatColRegion> GetNextColsThatCanbeMergeIntoText(ChatColRegion[] cols, ref int idx, RgbBitmapDataHelper dataHelper, Color bgcolor)
        {
            List<ChatColRegion> tmplist = new List<ChatColRegion>();
            while (idx < cols.Length)
            {
                if (cols[idx].RegionType != ColRegionTypeEnum.Text)
                    idx++;
                else
                    break;

            }

            while (idx < cols.Length)
            {
                if (cols[idx].RegionType == ColRegionTypeEnum.Text)
                {


                    if (tmplist.Count == 0 || CheckColRegion(cols, idx))
                    {
                        tmplist.Add(cols[idx]);
                        idx++;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }


            return tmplist;
        }

        /// <summary>
        /// Two neighbouring text columns join when the gap between them is under twice the row
        /// height or under 10 pixels, and their darkest non-background colours are more than 0.8
        /// similar. For example, with height 20, a gap of 35 passes the distance test, while a gap
        /// of 45 fails it.
        /// </summary>
        private static bool CheckColRegion(ChatColRegion[] cols, int idx)
        {
            bool rt = true;

            if (idx > 0)
            {
                ChatColRegion col1 = cols[idx - 1];
                if (col1.RegionType == ColRegionTypeEnum.Text)
                {
                    ChatColRegion col2 = cols[idx];

                    int gap = col2.ColRegion.ColumnStart - col1.ColRegion.ColumnEnd - 1;
                    int maxHeight = col2.ColRegion.Height;
                    rt = gap < maxHeight * 2 || gap < 10;

                    if (rt)
                    {
                        Color color1 = col1.DarkMostColorExcepBackColor;
                        Color color2 = col2.DarkMostColorExcepBackColor;

                        double similarity = ErenLib.Extensions.ColorEx.xCalcSimilarity(color1, color2);

                        rt = similarity > 0.8;
                    }

                }
            }

            return rt;
        }

        private static int GetLeftMarginInRow(StartAndEndIndex row, int leftMargin, int rightMargin, SumArray sumArr)
        {
            return sumArr.GetLeftMargin(row.StartIndex, row.EndIndex, leftMargin, sumArr.Columns - rightMargin - 1);
        }
        private static int GetRightMarginInRow(StartAndEndIndex row, int leftMargin, int leftMarginInRow, int rightMargin, SumArray sumArr)
        {
            return sumArr.GetRightMargin(row.StartIndex, row.EndIndex, leftMargin, sumArr.Columns - rightMargin - 1);
        }

        /// <summary>
        /// 去掉与图片上下边缘相接的行
        /// </summary>
        private static void EliminateRows(List<StartAndEndIndex> rows, int imgRows)
        {
            // A band starting at row 0 or ending at the last row touches the image edge and is
            // removed.
            if (rows.Count > 0 && rows[0].StartIndex == 0)
            {
                rows.RemoveAt(0);
            }

            if (rows.Count > 0 && rows.xLast().EndIndex >= imgRows - 1)
            {
                rows.xRemoveLast();
            }


        }

        /// <summary>
        /// A band under 5 rows tall is absorbed when the gap above or below it is under 8 rows, and
        /// it joins the nearer neighbour. A missing neighbour counts as int.MaxValue, so the first
        /// band can only join the next one, and a lone band is kept. After removal, i is stepped
        /// back so the merged neighbour is checked again. Example: bands 10-30, 33-35 and 50-70
        /// give a gap of 2 above and 14 below the middle band, so it joins the first, leaving 10-35
        /// and 50-70.
        /// </summary>
        private static void EliminateRowsHasSamllGap(List<StartAndEndIndex> rows)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (IsSmallRow(rows[i]))
                {
                    int blankSpaceAboveTheRow = BlankSpaceAboveTheRow(rows, i);
                    int blankSpaceBelowTheRow = BlankSpaceBelowTheRow(rows, i);
                    if (blankSpaceAboveTheRow < 8 || blankSpaceBelowTheRow < 8)
                    {
                        if (blankSpaceAboveTheRow > blankSpaceBelowTheRow)
                        {
                            UnionRow(rows, i, i + 1);
                        }
                        else
                        {
                            UnionRow(rows, i, i - 1);
                        }

                        rows.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Stretches the target band to cover the source: a later source extends the target's end,
        /// and an earlier source moves the target's start back.
        /// </summary>
        private static void UnionRow(List<StartAndEndIndex> rows, int from, int to)
        {
            if (from > to)
            {
                rows[to].EndIndex = rows[from].EndIndex;
            }
            else
            {
                rows[to].StartIndex = rows[from].StartIndex;
            }
        }

        private static int BlankSpaceBelowTheRow(List<StartAndEndIndex> rows, int i)
        {
            int rt = int.MaxValue;
            if (i < rows.Count - 1)
            {
                rt = rows[i + 1].StartIndex - rows[i].EndIndex - 1;
            }

            return rt;
        }

        private static int BlankSpaceAboveTheRow(List<StartAndEndIndex> rows, int index)
        {
            int rt = int.MaxValue;

            if (index > 0)
            {
                rt = rows[index].StartIndex - rows[index - 1].EndIndex - 1;
            }

            return rt;

        }

        private static bool IsSmallRow(StartAndEndIndex r)
        {
            return r.EndIndex - r.StartIndex + 1 < 5;

        }

        /// <summary>
        /// Tests every image row, but only across the columns between the page margins, so the
        /// scroll bar and margins do not count as content.
        /// </summary>
        private static bool[] IsBackgroundRow(SumArray bgPixelSumArr, int leftMargin, int rightMargin)
        {
            ImageRegion region = new ImageRegion(0, bgPixelSumArr.Rows - 1, leftMargin, bgPixelSumArr.Columns - rightMargin - 1);
            return bgPixelSumArr.IsBackgroundRow(region);
        }

        /// <summary>
        /// Each non-background column run in the line becomes one segment; run indexes are relative
        /// to the line's start column, and the column start is added back before margins are
        /// measured.
        /// </summary>
        private static ChatColRegion[] AnalyzeColRegion(ChatRowRegion region, RgbBitmapDataHelper dataHelper, SumArray bgPixelSumArr, Color bgColor)
        {
            //这一行只用负责列
            bool[] colArr = bgPixelSumArr.IsBackgroundColomn(region.RowRegion);

            //从这里面扣一下边白边
            List<StartAndEndIndex> cols = RangeOfBool.FindRange_False(colArr);

            //每一列所属于的行号应该是一样的
            List<ChatColRegion> rtlist = new List<ChatColRegion>();

            int colStart = region.RowRegion.ColumnStart;
            int rowStart = region.RowRegion.RowStart;
            int rowEnd = region.RowRegion.RowEnd;

            for (int i = 0; i < cols.Count; i++)
            {
                int columnStart = cols[i].StartIndex + colStart;
                int colummEnd = cols[i].EndIndex + colStart;


                int topMargin = bgPixelSumArr.GetTopMargin(rowStart, rowEnd, columnStart, colummEnd);

                int bottomMargin = bgPixelSumArr.GetBottomMargin(rowStart, rowEnd, columnStart, colummEnd);


                // Each segment's top and bottom margins are measured only within its own columns,
                // and together they must leave at least one content row.
                Util.Assert(topMargin + bottomMargin < region.RowRegion.Height && colummEnd <= region.RowRegion.ColumnEnd);


                ImageRegion colRegion = new ImageRegion(rowStart, rowEnd, columnStart, colummEnd);

                ChatColRegion col = ChatColRegion.Create(i, region, colRegion, topMargin, bottomMargin, dataHelper, bgColor,bgPixelSumArr);
                rtlist.Add(col);

            }


            return rtlist.ToArray();
        }


    }
}
