using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ErenLib.Extensions;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// Bitmap helpers of the chat screenshot reading: locked pixel access and whole-image edits.
    /// Rows are y and columns are x; colours are read and written as bytes.
    /// </summary>
    internal static partial class ImageHelper
    {
        /// <summary>Sees or sets one pixel at row i, column j; the fourth byte is the alpha where the caller edits an image.</summary>
        public delegate void PixelOperator(int i, int j, ref byte red, ref byte green, ref byte blue, ref byte alpha);

        /// <summary>The pixel format to lock: the image's own when it is 24 or 32 bits RGB, else 32bpp ARGB.</summary>
        private static PixelFormat LockFormat(Bitmap image)
        {
            switch (image.PixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                    return image.PixelFormat;
                default:
                    return PixelFormat.Format32bppArgb;
            }
        }

        /// <summary>Locks the whole image for reading and writing, hands its data to the action and unlocks it.</summary>
        public static void UseBitmapData(Bitmap image, Action<BitmapData> action)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, LockFormat(image));
            try
            {
                action(data);
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        /// <summary>Runs the action over a pixel reader of the locked image (changes it makes are kept).</summary>
        public static void DoWithDataHelper(Bitmap image, Action<RgbBitmapDataHelper> action)
        {
            UseBitmapData(image, data => action(new RgbBitmapDataHelper(data)));
        }

        /// <summary>The sum of the red, green and blue values of every pixel (0 for an all-black image).</summary>
        public static long GetSum(Bitmap image)
        {
            long sum = 0;
            DoWithDataHelper(image, helper =>
            {
                helper.GetColor(new ImageRegion(0, helper.Height - 1, 0, helper.Width - 1), (r, g, b) => sum += r + g + b);
            });
            return sum;
        }

        /// <summary>Calls the operator on every pixel, row by row, and writes back what it sets (32bpp ARGB image).</summary>
        public static unsafe void EditImage(Bitmap image, PixelOperator op)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                for (int i = 0; i < data.Height; i++)
                {
                    byte* p = (byte*)data.Scan0 + i * data.Stride;
                    for (int j = 0; j < data.Width; j++, p += 4)
                    {
                        op(i, j, ref p[2], ref p[1], ref p[0], ref p[3]);
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
        }
        /// <summary>A copy of the region (both ends inside) in the pixel format.</summary>
        public static Bitmap ClipImage(Bitmap image, ImageRegion region, PixelFormat format)
        {
            return image.Clone(new Rectangle(region.ColumnStart, region.RowStart, region.Width, region.Height), format);
        }

        /// <summary>Paints every pixel of the one colour (red, green and blue alike) in the other.</summary>
        public static void ReplaceColor(Bitmap image, Color from, Color to)
        {
            EditImage(image, (int i, int j, ref byte R, ref byte G, ref byte B, ref byte A) =>
            {
                if (R == from.R && G == from.G && B == from.B)
                {
                    R = to.R;
                    G = to.G;
                    B = to.B;
                }
            });
        }

        /// <summary>The image drawn at the new size (high-quality bicubic).</summary>
        public static Bitmap ResizeImage(Bitmap image, int width, int height)
        {
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(image, new Rectangle(0, 0, width, height));
            }
            return result;
        }

        /// <summary>Hands a 32bpp premultiplied-ARGB copy of the image to the action.</summary>
        public static void ConvertTo32bppPARGB(Bitmap image, Action<RgbBitmapDataHelper> action)
        {
            using (var copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppPArgb))
            {
                using (var g = Graphics.FromImage(copy))
                {
                    g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                }
                var data = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
                try
                {
                    action(new RgbBitmapDataHelper(data));
                }
                finally
                {
                    copy.UnlockBits(data);
                }
            }
        }

        /// <summary>An image of the colour grid, each cell drawn as a 16x16 block.</summary>
        public static Bitmap Create16x16PARGBImage(List<List<Color>> grid)
        {
            const int cell = 16;
            var result = new Bitmap(grid[0].Count * cell, grid.Count * cell, PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(result))
            {
                for (int i = 0; i < grid.Count; i++)
                {
                    for (int j = 0; j < grid[i].Count; j++)
                    {
                        using (var brush = new SolidBrush(grid[i][j]))
                        {
                            g.FillRectangle(brush, j * cell, i * cell, cell, cell);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Saves the image as PNG to the file, making its folder and replacing a file already there.</summary>
        public static void OverwriteRmt(Bitmap image, string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            if (File.Exists(filename)) File.Delete(filename);
            image.Save(filename, ImageFormat.Png);
        }

        /// <summary>Saves the image as PNG; with no file name, to a new file in the temporary folder. Returns the file.</summary>
        public static string SaveImage(Bitmap image, string filename)
        {
            filename = filename ?? PathEx.GetTmpFileName(".png");
            OverwriteRmt(image, filename);
            return filename;
        }

        /// <summary>Saves the image (see SaveImage) and opens it in the system's viewer, for looking at analysis results.</summary>
        public static void ShowDebugImage(Bitmap image, string filename)
        {
            var file = SaveImage(image, filename);
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }
    }
}
