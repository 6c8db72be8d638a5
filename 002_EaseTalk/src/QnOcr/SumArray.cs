/*
 * Builds a summed-area table over a bitmap, where each pixel equal to a chosen background colour
 * counts as 1, and answers rectangle queries from it. GetSumArray fills the table once, and every
 * later query reads it through GetCount, which sums any inclusive rectangle with at most four
 * lookups. The row and column helpers pass one-cell-wide rectangles to GetCount. The margin scans
 * and background flags build on those helpers by checking whether a row or column span is entirely
 * background.
 */
using ErenLib;
using System;
using System.Drawing;

namespace EaseTalk.QnOcr
{
    class SumArray
    {
        /// <summary>
        /// When built by GetSumArray, _arr[r, c] holds the number of background pixels in the
        /// rectangle from (0, 0) to (r, c) inclusive.
        /// </summary>
        private int[,] _arr;

        [VMP]
        public SumArray(int[,] a)
        {
            _arr = a;

            // The check runs after the assignment because Rows and Columns read _arr; a null
            // argument stops at the first test, so GetLength is never reached.
            Util.Assert(
                a != null && a.Rank == 2 && Rows > 0 && Columns > 0);
        }

        /// <summary>
        /// 获取上边距
        /// </summary>
        [VMP]
        public int GetTopMargin(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            // A row counts toward the margin only when all e cells in it are background. For
            // example, with columns 2..5, e is 4; if rows 0 and 1 score 4 and row 2 scores 3, the
            // result is 2.
            int e = colEnd - colStart + 1;
            Util.Assert(e > 0 && rowEnd >= rowStart);

            int step = rowStart;
            while (step <= rowEnd)
            {
                int ans = GetHorizontalCount(step, colStart, colEnd);
                if (ans == e)
                {
                    ++step;
                }
                else
                {
                    Util.Assert(ans < e);
                    break;
                }
            }

            // If every row in the range is background, the loop ends with step at rowEnd + 1, so
            // the whole height is returned.
            return step - rowStart;
        }

        /// <summary>
        /// 获取下边距
        /// </summary>
        [VMP]
        public int GetBottomMargin(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            int e = colEnd - colStart + 1;
            Util.Assert(e > 0 && rowEnd >= rowStart);

            int step = rowEnd;
            while (step >= rowStart)
            {
                int ans = GetHorizontalCount(step, colStart, colEnd);
                if (ans == e)
                {
                    --step;
                }
                else
                {
                    Util.Assert(ans < e);
                    break;
                }
            }

            // Counts background rows upward from rowEnd; if all are background, step reaches
            // rowStart - 1 and the result is the full height.
            return rowEnd - step;
        }

        /// <summary>
        /// 获取左边距
        /// </summary>
        [VMP]
        public int GetLeftMargin(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            // Here e is the row span, because a margin column must be background from rowStart to
            // rowEnd.
            int e = rowEnd - rowStart + 1;
            Util.Assert(e > 0 && colEnd >= colStart);

            int step = colStart;
            while (step <= colEnd)
            {
                int ans = GetVerticalCount(step, rowStart, rowEnd);
                if (ans == e)
                {
                    ++step;
                }
                else
                {
                    Util.Assert(ans < e);
                    break;
                }
            }

            // This is the number of fully background columns at the left, up to the full width
            // when none breaks the run.
            return step - colStart;
        }

        /// <summary>
        /// 获取右边距
        /// </summary>
        [VMP]
        public int GetRightMargin(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            int e = rowEnd - rowStart + 1;
            Util.Assert(e > 0 && colEnd >= colStart);

            int step = colEnd;
            while (step >= colStart)
            {
                int ans = GetVerticalCount(step, rowStart, rowEnd);
                if (ans == e)
                {
                    --step;
                }
                else
                {
                    Util.Assert(ans < e);
                    break;
                }
            }

            // Scans leftward from colEnd; if every column is background, step reaches colStart - 1
            // and the full width is returned.
            return colEnd - step;
        }

        [VMP]
        internal int GetCount(ImageRegion r)
        {
            return GetCount(r.RowStart, r.RowEnd, r.ColumnStart, r.ColumnEnd);
        }

        [VMP]
        public bool[] IsBackgroundRow(ImageRegion region)
        {
            // Entries are indexed relative to region.RowStart, so result[0] describes the region's
            // first row.
            bool[] result = new bool[region.Height];
            int w = region.Width;

            for (int i = region.RowStart; i <= region.RowEnd; ++i)
            {
                int count = GetHorizontalCount(i, region.ColumnStart, region.ColumnEnd);
                int index = i - region.RowStart;

                if (count == w)
                {
                    result[index] = true;
                }
                else if (count < w)
                {
                    result[index] = false;
                }
                else
                {
                    // A count above the width cannot come from a table built by GetSumArray, so
                    // this branch goes only to the assert and leaves the entry false.
                    Util.Assert(false);
                }
            }

            return result;
        }

        [VMP]
        public bool[] IsBackgroundColomn(ImageRegion region)
        {
            bool[] result = new bool[region.Width];
            int h = region.Height;

            for (int i = region.ColumnStart; i <= region.ColumnEnd; ++i)
            {
                // Any exception is logged, and that column keeps the default false before the loop
                // moves to the next column.
                try
                {
                    int count = GetVerticalCount(i, region.RowStart, region.RowEnd);
                    int index = i - region.ColumnStart;

                    if (count == h)
                    {
                        result[index] = true;
                    }
                    else if (count < h)
                    {
                        result[index] = false;
                    }
                    else
                    {
                        Util.Assert(false);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }

            return result;
        }

        public int Rows
        {
            [VMP]
            get
            {
                return _arr.GetLength(0);
            }
        }

        public int Columns
        {
            [VMP]
            get
            {
                return _arr.GetLength(1);
            }
        }

        [VMP]
        public int GetCount(int rowStart, int rowEnd, int colStart, int colEnd)
        {
            // All bounds are inclusive and must lie inside the table.
            Util.Assert(rowStart <= rowEnd && colStart <= colEnd &&
                rowStart + colStart <= rowEnd + colEnd &&
                rowStart >= 0 && colStart >= 0 &&
                rowEnd < Rows && colEnd < Columns);

            // -1 is returned only when indexing throws, and the exception is logged first.
            int ans = -1;
            try
            {
                // The branches drop the terms that would index row or column -1 when the rectangle
                // touches the top or left edge.
                if (rowStart == 0)
                {
                    if (colStart == 0)
                    {
                        ans = _arr[rowEnd, colEnd];
                    }
                    else
                    {
                        ans = _arr[rowEnd, colEnd] - _arr[rowEnd, colStart - 1];
                    }
                }
                else
                {
                    if (colStart == 0)
                    {
                        ans = _arr[rowEnd, colEnd] - _arr[rowStart - 1, colEnd];
                    }
                    else
                    {
                        // This is inclusion-exclusion. For example, on a 2x2 all-background image
                        // the table is [[1,2],[2,4]], and the cell (1,1) gives 4 - 2 - 2 + 1 = 1.
                        ans = _arr[rowEnd, colEnd] - _arr[rowStart - 1, colEnd] -
                            _arr[rowEnd, colStart - 1] + _arr[rowStart - 1, colStart - 1];
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return ans;
        }

        [VMP]
        public int GetHorizontalCount(int row, int colStart, int colEnd)
        {
            return GetCount(row, row, colStart, colEnd);
        }

        [VMP]
        public int GetVerticalCount(int column, int rowStart, int rowEnd)
        {
            return GetCount(rowStart, rowEnd, column, column);
        }

        /// <summary>
        /// Pixels of the row between the columns (inclusive) that are not background.
        /// </summary>
        public int GetRowPureSum(int row, int colStart, int colEnd)
        {
            // The span width minus the background count leaves the non-background pixels. For
            // example, columns 3..7 with 2 background pixels give 5 - 2 = 3.
            return colEnd - colStart + 1 - GetHorizontalCount(row, colStart, colEnd);
        }

        /// <summary>
        /// Pixels of the column between the rows (inclusive) that are not background.
        /// </summary>
        public int GetColumnPureSum(int column, int rowStart, int rowEnd)
        {
            return rowEnd - rowStart + 1 - GetVerticalCount(column, rowStart, rowEnd);
        }

        /// <summary>
        /// 获取背景矩阵，颜色等于背景色的部分计为1
        /// </summary>
        [VMP]
        public static SumArray GetSumArray(RgbBitmapDataHelper bitmap, Color background)
        {
            // The table is indexed [row, column], and GetColour is called with the row first
            // throughout.
            int[,] ans = new int[bitmap.Height, bitmap.Width];

            // The first cell, the first row and the first column are seeded separately so the
            // general recurrence below never reads index -1.
            ans[0, 0] = bitmap.GetColour(0, 0).Equals(background) ? 1 : 0;
            for (int i = 1; i < bitmap.Width; ++i)
            {
                ans[0, i] = ans[0, i - 1] + (bitmap.GetColour(0, i).Equals(background) ? 1 : 0);
            }

            for (int i = 1; i < bitmap.Height; ++i)
            {
                ans[i, 0] = ans[i - 1, 0] + (bitmap.GetColour(i, 0).Equals(background) ? 1 : 0);
            }

            for (int i = 1; i < bitmap.Height; ++i)
            {
                for (int j = 1; j < bitmap.Width; ++j)
                {
                    // Each cell adds the sums above and to the left, then subtracts their overlap,
                    // which was counted twice, and finally adds this pixel's own 0 or 1.
                    ans[i, j] = ans[i - 1, j] + ans[i, j - 1] -
                        ans[i - 1, j - 1] + (bitmap.GetColour(i, j).Equals(background) ? 1 : 0);
                }
            }

            return new SumArray(ans);
        }
    }
}
