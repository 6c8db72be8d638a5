/*
 * An abstract base that takes the size, bytes per pixel and per-row padding from locked
 * BitmapData; subclasses read pixels through GetColour.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace EaseTalk.QnOcr
{
	internal abstract class BitmapDataHelper
	{
		public int Width;
		public int Height;

		public int SkipBytesOfRow; // skip = Stride - bmpWidth*bpp 即每行末尾跳过的字节数 

		public int BytesPerPixel;
		public abstract Color GetColour(int row, int column);

		public BitmapData Data;

		public BitmapDataHelper(BitmapData bmpData)
		{
			this.Data = bmpData;

			Width = bmpData.Width;
			Height = bmpData.Height;
			int pixelSize = Image.GetPixelFormatSize(bmpData.PixelFormat); // 每个像素占用的位数
			// Formats below a whole byte per pixel, such as 1 or 4 bits, throw.
			if (pixelSize % 8 != 0) throw new Exception("相素值必须是8的倍数，可惜不想写那么多种支持！ - " + pixelSize);
			BytesPerPixel = pixelSize / 8;
			// Example: width 10, 24 bpp (3 bytes), stride 32 gives 32 - 30 = 2 padding bytes; Abs
			// covers bottom-up bitmaps with negative stride.
			SkipBytesOfRow = Math.Abs(bmpData.Stride) - Width * BytesPerPixel;
		}
	}
}
