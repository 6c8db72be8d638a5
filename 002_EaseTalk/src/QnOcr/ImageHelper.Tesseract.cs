using System.Drawing;
using System.Drawing.Imaging;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// The image preparation of the older Tesseract line OCR (Ocr.DoOcr, PrepareImageListToOcr).
    /// </summary>
    internal static partial class ImageHelper
    {
        /// <summary>
        /// A black-and-white copy of the image: a pixel darker than mid grey (luma below 128)
        /// turns black, every other one white.
        /// </summary>
        public static Bitmap ToBinaryBlackWhite(Bitmap image)
        {
            var result = image.Clone(new Rectangle(0, 0, image.Width, image.Height), PixelFormat.Format32bppArgb);
            EditImage(result, (int i, int j, ref byte r, ref byte g, ref byte b, ref byte a) =>
            {
                byte v = (r * 299 + g * 587 + b * 114) / 1000 < 128 ? (byte)0 : (byte)255;
                r = v; g = v; b = v; a = 255;
            });
            return result;
        }

        /// <summary>The image drawn at the new size; disposeImage disposes the image given.</summary>
        public static Bitmap ResizeImage(Bitmap image, int width, int height, bool disposeImage)
        {
            var result = ResizeImage(image, width, height);
            if (disposeImage) image.Dispose();
            return result;
        }

        /// <summary>count copies of the image, one for each row the OCR reads at the same time (a Bitmap is not shared between threads).</summary>
        public static Bitmap[] SplitAnalyzer(this Bitmap image, int count)
        {
            var copies = new Bitmap[count];
            for (int i = 0; i < count; i++)
            {
                copies[i] = image.Clone(new Rectangle(0, 0, image.Width, image.Height), image.PixelFormat);
            }
            return copies;
        }
    }
}
