/*
 * Reads and writes pixels of bitmap data locked from a Bitmap through raw pointers, taking each
 * pixel as blue, green, red bytes at Scan0 + row * Stride + column * BytesPerPixel. It offers
 * single-pixel reads, callbacks over a rectangle or a column, and the mean or most common colour
 * of a rectangle. It can also crop into a new 32-bit ARGB bitmap with optional padding and draw
 * rectangle outlines back into the locked data. The pointer methods do no range checks, so every
 * coordinate passed to them must lie inside the locked image.
 */
namespace EaseTalk.QnOcr {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Collections.Generic;
    using ErenLib;
    using ErenLib.Extensions;
    using EaseTalk.QnOcr.Chat;


    class RgbBitmapDataHelper : BitmapDataHelper {

        public delegate void PixelVisitor(byte red, byte green, byte blue);

        public RgbBitmapDataHelper(BitmapData tdata) : base(tdata) {
        }
        unsafe bool isSameColor(int startRowIndex, Color color) {
            byte* p = (byte*)(void*)Data.Scan0;
            p += startRowIndex * BytesPerPixel;
            var tr = color.R;
            var tg = color.G;
            var tb = color.B;
            bool r = true;
            for (int i = 0; i < Height; i++) {
                if (p[2] != tr || p[1] != tg || *p != tb) {
                    r = false;
                    break;
                }
                p += Data.Stride;
            }
            return r;
        }
        /// <summary>
        /// Output pixel (i, j) maps to source (i + RowStart - paddingLen, j + ColumnStart -
        /// paddingLen). A 10 by 5 region with paddingLen 2 gives a 14 by 9 result in which rows 0-1
        /// and 7-8 and columns 0-1 and 12-13 get paddingColor. Any mapped position outside the
        /// source is padded as well. Every pixel is written fully opaque.
        /// </summary>
        internal Bitmap Crop(ImageRegion region, Color paddingColor, int paddingLen = 0, ImageHelper.PixelOperator op = null) {
            var w = region.Width + paddingLen * 2;
            var h = region.Height + paddingLen * 2;
            var result = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var padRowBottomStart = region.Height + paddingLen;
            var padColRightStart = region.Width + paddingLen;
            ImageHelper.EditImage(result, (int i, int j, ref byte R, ref byte G, ref byte B, ref byte A) => {
                var rct = i + region.RowStart - paddingLen;
                var cct = j + region.ColumnStart - paddingLen;

                if (rct < 0 || rct >= Data.Height
                    || cct < 0 || cct >= Data.Width
                    || paddingLen > 0
                        && (i < paddingLen || i >= padRowBottomStart
                             || j < paddingLen || j >= padColRightStart)
                ) {
                    R = paddingColor.R;
                    G = paddingColor.G;
                    B = paddingColor.B;
                } else {
                    byte red, green, blue;
                    GetColor(rct, cct, out red, out green, out blue);
                    byte gray = 0;
                    // op may rewrite the colour before it is stored. The gray value it receives
                    // starts at 0 and is not read afterwards.
                    if (op != null) op(i, j, ref red, ref green, ref blue, ref gray);
                    R = red; G = green; B = blue;
                }
                A = 255;
            });
            return result;
        }

        /// <summary>
        /// Averages each channel over the rectangle, bounds inclusive, and truncates the result.
        /// For example, red values summing to 11 over 2 pixels give 5.
        /// </summary>
        public Color GetMeanColor(int rowStart, int rowEnd, int colStart, int columnEnd) {
            int sr = 0, sg = 0, sb = 0;
            for (int i = rowStart; i <= rowEnd; i++) {
                for (int j = colStart; j <= columnEnd; j++) {
                    byte r, g, b;
                    GetColor(i, j, out r, out g, out b);
                    sr += r;
                    sg += g;
                    sb += b;
                }
            }
            int cnt = (rowEnd - rowStart + 1) * (columnEnd - colStart + 1);
            double y = 1.0 / cnt;
            int r1 = (int)(sr * y);
            int g1 = (int)(sg * y);
            int b1 = (int)(sb * y);
            return Color.FromArgb(r1, g1, b1);
        }

        /// <summary>
        /// Counts each distinct ARGB value in the inclusive rectangle and returns the most frequent
        /// one, with its count in maxCount. Only a strictly larger count replaces the current
        /// choice, so on a tie the first entry met while enumerating the dictionary is kept. An
        /// empty rectangle fails the assertion.
        /// </summary>
        public Color GetMostCommonColor(int rowStart, int rowEnd, int colStart, int colEnd, out int maxCount) {
            Dictionary<int, int> set = new Dictionary<int, int>();
            for (int i = rowStart; i <= rowEnd; i++) {
                for (int j = colStart; j <= colEnd; j++) {
                    var c = GetColour(i, j);
                    var k = c.ToArgb();
                    if (!set.ContainsKey(k)) {
                        set[k] = 1;
                    } else {
                        set[k] += 1;
                    }
                }
            }
            int argb = 0;
            maxCount = 0;
            foreach (var kv in set) {
                if (kv.Value > maxCount) {
                    maxCount = kv.Value;
                    argb = kv.Key;
                }
            }
            Util.Assert(set.Count > 0 && maxCount > 0);
            return Color.FromArgb(argb);
        }
        unsafe public void Map(int rowStart, int rowEnd, int colEnd, Func<Color, bool> visitor) {
            byte* p = (byte*)(void*)Data.Scan0;
            p += rowStart * BytesPerPixel + rowEnd * Data.Stride;
            for (int i = rowEnd; i <= colEnd; i++) {
                var br = visitor(System.Drawing.Color.FromArgb(p[2], p[1], *p));
                if (br) {
                    p += Data.Stride;
                } else {
                    return;
                }
            }
        }
        /// <summary>
        /// Visits the region row by row, left to right, with every edge inclusive, and passes red,
        /// green, blue to the callback. t keeps the start of the current row, so each row begins
        /// again at ColumnStart.
        /// </summary>
        unsafe public void GetColor(
            ImageRegion region
            , Action<byte, byte, byte> colorVisitor) {
            byte* t = (byte*)(void*)Data.Scan0 + region.ColumnStart * BytesPerPixel + region.RowStart * Data.Stride;
            for (int y = region.RowStart; y <= region.RowEnd; y++) {
                byte* row = t;
                for (int x = region.ColumnStart; x <= region.ColumnEnd; x++) {
                    colorVisitor(row[2], row[1], *row);
                    row += BytesPerPixel;
                }
                t += Data.Stride;
            }
        }
        /// <summary>
        /// The pointer moves by rowStart * BytesPerPixel once and then by Stride per step. The
        /// visitor therefore sees the pixel at that horizontal offset in every row, top to bottom,
        /// for the full Height.
        /// </summary>
        unsafe public void Map(int rowStart, PixelVisitor visitor) {
            byte* p = (byte*)(void*)Data.Scan0;
            p += rowStart * BytesPerPixel;
            for (int j = 0; j < Height; j++) {
                visitor(p[2], p[1], *p);
                p += Data.Stride;
            }
        }
        /// <summary>
        /// Uses the same address formula as the byte-returning GetColor overload below, but wraps
        /// the three channels in a Color.
        /// </summary>
        unsafe public override Color GetColour(int row, int column) {
            byte* p = (byte*)(void*)Data.Scan0 + Data.Stride * row + column * BytesPerPixel;
            return Color.FromArgb(p[2], p[1], *p);
        }
        unsafe public void GetColor(int row, int column, out byte red, out byte green, out byte blue) {
            byte* p = (byte*)(void*)Data.Scan0 + Data.Stride * row + column * BytesPerPixel;
            red = p[2];
            green = p[1];
            blue = *p;
        }

        /// <summary>
        /// Draws a one-pixel outline in place. The top and bottom rows span the full width, and the
        /// side columns run from RowStart + 1 to RowEnd - 1, so each corner is written only by a
        /// row. For a region one row high the side count is -1 and no column is drawn.
        /// </summary>
        internal void DrawRegion(ImageRegion region, Color selColor) {
            ColorRow(region.RowStart, region.ColumnStart, region.ColumnEnd, selColor);
            ColorRow(region.RowEnd, region.ColumnStart, region.ColumnEnd, selColor);
            ColorCol(region.ColumnStart, region.RowStart + 1, region.RowEnd - 1, selColor);
            ColorCol(region.ColumnEnd, region.RowStart + 1, region.RowEnd - 1, selColor);
        }
        /// <summary>
        /// Writes bytes in blue, green, red order to match the read methods, stepping by Stride to
        /// move down one row.
        /// </summary>
        unsafe void ColorCol(int colorColIndex, int rowStart, int rowEnd, Color color) {
            var count = rowEnd - rowStart + 1;
            byte* t = (byte*)(void*)Data.Scan0;
            t += Data.Stride * rowStart + colorColIndex * BytesPerPixel;
            for (int i = 0; i < count; i++) {
                *t = color.B;
                t[1] = color.G;
                t[2] = color.R;
                t += Data.Stride;
            }
        }
        /// <summary>
        /// Uses the same byte order as ColorCol but steps by BytesPerPixel to move along the row.
        /// </summary>
        unsafe void ColorRow(int colorRowIndex, int colStart, int colEnd, Color color) {
            var count = colEnd - colStart + 1;
            byte* t = (byte*)(void*)Data.Scan0;
            t += Data.Stride * colorRowIndex + colStart * BytesPerPixel;
            for (int i = 0; i < count; i++) {
                *t = color.B;
                t[1] = color.G;
                t[2] = color.R;
                t += BytesPerPixel;
            }
        }

    }
}
