/*
 * Reduces emoji bitmaps to small color summaries and supplies supporting types for analysing emoji
 * sizes and chat-image layout. A 64x64 bitmap is averaged into a pyramid of 16x16, 4x4, 2x2 and
 * 1x1 color grids, each level built only from the level above it. EmojiImageHelper loads the
 * reference emoji bitmaps once, in its static constructor. Two result classes report size
 * statistics in a message box. RangeOfBool turns a bool array into runs of equal values. The
 * region classes link rows and columns of a chat image to their parents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.QnOcr;

namespace EaseTalk.QnOcr.Chat
{
    class EmojiSizeEqualAnalyzeResult
    {
        public int Width;
        public int Height;
        public List<EmojiItem> Items;
        public EmojiSizeEqualAnalyzeResult(int a, int b)
        {
            Width = a;
            Height = b;
            Items = new List<EmojiItem>();
        }

        /// <summary>
        /// Works on a local copy of v and shows the text in a WPF message box. Sorts the caller's
        /// list in place, ascending by item count. Each line lists the Index values of the items
        /// that share one size.
        /// </summary>
        internal static void Show(string v, List<EmojiSizeEqualAnalyzeResult> list)
        {
            v += $"以下按从多到少" + $"，共{list.Count}种尺寸\n";
            list.Sort((l, r) => l.Items.Count.CompareTo(r.Items.Count));
            foreach (var item in list)
            {
                v += $"尺寸{item.Width}*{item.Height}有{item.Items.Select(y=>y.Index).xToString()}个\n"; 
            }
            System.Windows.MessageBox.Show(v);
        }
    }

    class EmojiSizeAnalyzeResult
    {
        /// <summary>
        /// Each maximum starts at int.MinValue and each minimum at int.MaxValue, so a min/max
        /// comparison against any real size replaces them. If nothing is recorded, Show prints
        /// these extreme values.
        /// </summary>
        public int MaxWidth = int.MinValue;
        public int MinWidth = int.MaxValue;
        public int MaxHeight = int.MinValue;
        public int MinHeight = int.MaxValue;
        public int MaxArea = int.MinValue;
        public int MinArea = int.MaxValue;

        public void Show(string v)
        {
            var doc = v + "注意：下列尺寸指容纳所有图标容器的尺寸！\n\n";
            doc += "最大宽度是：" + MaxWidth + "；最小宽度是：" + MinWidth + "\n";
            doc += "最大高度是：" + MaxHeight + "；最小高度是：" + MinHeight + "\n";
            doc += "最大面积是：" + MaxArea + "；最小面积是：" + MinArea + "\n";
            System.Windows.MessageBox.Show(doc);
        }
    }

    static class EmojiImageHelper
    {
        static List<Bitmap> Mag100List = null;

        const string Mag100Dir = @"C:\Users\demo\Desktop\emoji\100\";
        const string Mag125Dir = @"C:\Users\demo\Desktop\emoji\125\";

        public const int MaxIndex = 97;

        /// <summary>
        /// Loads indices 0 through MaxIndex, which is 98 bitmaps. The first exception is logged and
        /// stops the loop, so the list keeps only the bitmaps loaded before the failure.
        /// </summary>
        static EmojiImageHelper()
        {
            try
            {
                Mag100List = new List<Bitmap>();
                for (int i = 0; i <= MaxIndex; i++)
                {
                    var img = new Bitmap(Get100Path(i));
                    Mag100List.Add(img);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException if p is beyond what the static constructor managed to
        /// load.
        /// </summary>
        public static Bitmap Mag100At(int p)
        {
            return Mag100List[p];
        }

        static string Get100Path(int i)
        {
            return $@"{Mag100Dir}Image_{i}@1x.png";
        }
    }

    static class Emoji64x64PyramidHelper
    {
        /// <summary>
        /// Each level is averaged from the level above it rather than from the bitmap. The input
        /// must be exactly 64x64, which the assert checks.
        /// </summary>
        public static Emoji64x64Pyramid Create(Bitmap bmp)
        {
            Util.Assert(
                bmp.Width == 64 && bmp.Height == 64
                , "");

            var emo = new Emoji64x64Pyramid();
            emo.P16x16 = Get16x16PixelAverage(bmp);
            emo.P4x4 = Get4x4PixelAverage(emo.P16x16);
            emo.P2x2 = Get2x2PixelAverage(emo.P4x4);
            emo.P1x1 = Get1x1PixelAverage(emo.P2x2);
            return emo;
        }

        /// <summary>
        /// Averages cells [0..1][0..1] of the 2x2 grid into a single color.
        /// </summary>
        static Color Get1x1PixelAverage(List<List<Color>> a)
        {
            return Get2x2PixelAverage(a, 0, 1, 0, 1);
        }

        /// <summary>
        /// Averages the inclusive block a[rStartIndex..rEndIndex][cStartIndex..cEndIndex] into one
        /// color. Alpha is discarded and the result is opaque.
        /// </summary>
        static Color Get2x2PixelAverage(List<List<Color>> a, int rStartIndex, int rEndIndex, int cStartIndex, int cEndIndex)
        {
            int rSum = 0;
            int gSum = 0;
            int bSum = 0;
            for (int i = rStartIndex; i <= rEndIndex; i++)
            {
                for (int j = cStartIndex; j <= cEndIndex; j++)
                {
                    var color = a[i][j];
                    rSum += color.R;
                    gSum += color.G;
                    bSum += color.B;
                }
            }
            // Each channel average is cut toward zero. For example, red values 255, 254, 0 and 0
            // sum to 509, and 509 * 0.25 = 127.25 becomes 127.
            int count = (rEndIndex - rStartIndex + 1) * (cEndIndex - cStartIndex + 1);
            var count2 = 1.0 / count;
            var rAvg = (int)(rSum * count2);
            var gAvg = (int)(gSum * count2);
            var bAvg = (int)(bSum * count2);

            return Color.FromArgb(rAvg, gAvg, bAvg);
        }

        static List<List<Color>> Get2x2PixelAverage(List<List<Color>> a)
        {
            return GetNxN16x16PixelAverage(a, 2);
        }

        /// <summary>
        /// Splits the grid into N x N blocks of N x N cells each, so the input must be N*N cells
        /// wide and tall. With N=4, a 16x16 grid gives a 4x4 grid, with block rows 0-3, 4-7, 8-11
        /// and 12-15. With N=2, a 4x4 grid gives a 2x2 grid.
        /// </summary>
        static List<List<Color>> GetNxN16x16PixelAverage(List<List<Color>> a, int N)
        {
            var r = new List<List<Color>>();
            for (int rIndex = 0; rIndex < N; rIndex++)
            {
                var rStartIndex = rIndex * N;
                var rEndIndex = rStartIndex + N - 1;
                var list = new List<Color>();
                r.Add(list);
                for (int cIndex = 0; cIndex < N; cIndex++)
                {
                    var cStartIndex = cIndex * N;
                    var cEndIndex = cStartIndex + N - 1;

                    var rgb = Get2x2PixelAverage(a, rStartIndex, rEndIndex, cStartIndex, cEndIndex);
                    list.Add(rgb);
                }
            }
            return r;
        }

        static List<List<Color>> Get4x4PixelAverage(List<List<Color>> a)
        {
            return GetNxN16x16PixelAverage(a, 4);
        }

        /// <summary>
        /// Cuts the 64x64 bitmap into a 16x16 grid of 4x4-pixel blocks. Block (r, c) covers pixel
        /// rows 4r to 4r+3 and columns 4c to 4c+3.
        /// </summary>
        static List<List<Color>> Get16x16PixelAverage(Bitmap a)
        {
            List<List<Color>> r = null;

            int N = 4;
            int M = 16;

            // The result is captured from inside the callback. If the callback never runs, the
            // method returns null.
            ImageHelper.ConvertTo32bppPARGB(a, imgData =>
            {
                var rows = new List<List<Color>>();
                for (int rIndex = 0; rIndex < M; rIndex++)
                {
                    var rStartIndex = rIndex * N;
                    var rEndIndex = rStartIndex + N - 1;
                    var list = new List<Color>(); // 每一个list对应一行有16个颜色的列表
                    rows.Add(list);
                    for (int cIndex = 0; cIndex < M; cIndex++)
                    {
                        var cStartIndex = cIndex * N;
                        var cEndIndex = cStartIndex + N - 1;

                        var rgb = imgData.GetMeanColor(rStartIndex, rEndIndex, cStartIndex, cEndIndex); // 求出每一个块的平均颜色
                        list.Add(rgb);
                    }
                }
                r = rows;
            });
            return r;
        }

        /// <summary>
        /// Loads the reference emoji with index i from disk and builds its pyramid. The bitmap must
        /// be 64x64.
        /// </summary>
        internal static Emoji64x64Pyramid Create(int i)
        {
            string path = $@"C:\Users\demo\Desktop\emoji\100\Image_{i}@1x.png";
            var img = new Bitmap(path);
            return Create(img);
        }

        /// <summary>
        /// Writes one image per pyramid level, each to its own directory, named by the index i.
        /// </summary>
        internal static void Save(Emoji64x64Pyramid emoji, int i)
        {
            // 16 x 16
            var img16 = ImageHelper.Create16x16PARGBImage(emoji.P16x16);
            ImageHelper.OverwriteRmt(img16, $@"C:\Users\demo\Desktop\16x16\{i}.png");

            // 4 x 4
            var img4 = ImageHelper.Create16x16PARGBImage(emoji.P4x4);
            ImageHelper.OverwriteRmt(img4, $@"C:\Users\demo\Desktop\4x4\{i}.png");
            // 2 x 2
            var img2 = ImageHelper.Create16x16PARGBImage(emoji.P2x2);
            ImageHelper.OverwriteRmt(img2, $@"C:\Users\demo\Desktop\2x2\{i}.png");
            // 1 x 1
            var emo = new List<List<Color>>() { new List<Color> { emoji.P1x1 }, };
            var img1 = ImageHelper.Create16x16PARGBImage(emo);
            ImageHelper.OverwriteRmt(img1, $@"C:\Users\demo\Desktop\1x1\{i}.png");
        }
    }

    /// <summary>
    /// Holds the average colors of one 64x64 emoji at four resolutions. The grids are indexed
    /// [row][column].
    /// </summary>
    class Emoji64x64Pyramid
    {
        public Color P1x1;
        public List<List<Color>> P2x2;
        public List<List<Color>> P4x4;
        public List<List<Color>> P16x16;
    }

    class EmojiItem
    {
        public int Index;
        public string Text;
        public string Desc;
        public Emoji64x64Pyramid Pyramid;
        public int Width;
        public int Height;

        /// <summary>
        /// double.MinValue marks "not yet computed". The ratio is computed once, so later changes
        /// to Width or Height are not reflected.
        /// </summary>
        private double _wdh = double.MinValue;
        public double WidthDivHeight()
        {
            if (_wdh == double.MinValue)
            {
                _wdh = (double)Width / Height;
            }
            
            return _wdh;
        }

        public EmojiItem()
        {

        }
        public EmojiItem(string desc, string text)
        {
            Text = text;
            Desc = desc;
        }
    }

    static class RangeOfBool
    {
        public static List<StartAndEndIndex> FindRange_True(bool[] a)
        {
            return FindRangeCore(a, true);
        }

        public static List<StartAndEndIndex> FindRange_False(bool[] a)
        {
            return FindRangeCore(a, false);
        }

        /// <summary>
        /// Collects the maximal runs of consecutive elements equal to dst, using inclusive indices.
        /// An empty array gives an empty list. For example, [F,T,T,F,T] searched for true gives
        /// {1,2} and {4,4}.
        /// </summary>
        private static List<StartAndEndIndex> FindRangeCore(bool[] a, bool dst)
        {
            var r = new List<StartAndEndIndex>();
            StartAndEndIndex item = null;
            for (int i = 0; i < a.Length; i++)
            {
                var value = a[i];
                if (value == dst)
                {
                    if (item == null)
                    {
                        item = new StartAndEndIndex { StartIndex = i, EndIndex = i };
                    }
                    else
                    {
                        // The run started earlier and has continued without a break, so i is
                        // always EndIndex+1 here.
                        item.EndIndex++;
                    }
                }
                else
                {
                    if (item != null)
                    {
                        r.Add(item);
                        item = null;
                    }
                }
            }
            // Closes a run that reaches the end of the array, since no later differing value will
            // close it.
            if (item != null)
            {
                r.Add(item);
            }
            return r;
        }
    }

    class StartAndEndIndex
    {
        public int StartIndex;
        public int EndIndex;
        public int Length
        {
            get
            {
                // Both ends are inclusive, so a run with StartIndex=EndIndex has length 1.
                return EndIndex - StartIndex + 1;
            }
        }
    }

    class QnChatImage
    {
        Bitmap _img;
        System.Drawing.Color _bgColor;
        SumArray _bgSumArray;
        public List<RowRegion> RowsRegion;

        /// <summary>
        /// Keeps the bitmap and runs Init on it.
        /// </summary>
        public QnChatImage(Bitmap a)
        {
            _img = a;
            Init(a);
        }

        private void Init(Bitmap img)
        {
        }
    }

    class RowRegion
    {
        public int Index;

        public ImageRegion Region;

        public ColumnRegion ColumnsRegion;

        /// <summary>
        /// Points back to the image that contains this row, as ParentRow does for columns.
        /// </summary>
        private QnChatImage ParentImage;
    }

    class ColumnRegion
    {
        public int Index;

        public ImageRegion Region;

        public RowRegion ParentRow;
    }
}
