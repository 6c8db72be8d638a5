using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using EaseTalk.QnOcr.Image2;

namespace EaseTalk.QnOcr
{
    partial class Ocr
    {
        /// <summary>
        /// Recognizes each column's text through the local OCR service and keeps it in the column
        /// and in the column cache. The column image is its tight region as captured, one pixel wider
        /// on every side (backColor is not used). When the service is down the columns keep what
        /// they had; a column with no result is left alone.
        /// </summary>
        public static void RecognizeColumns(List<ChatColRegion> ccrlist, Bitmap img, Color backColor)
        {
            if (!Image2Helper.IsServerOk)
            {
                return;
            }
            var images = new List<Bitmap>();
            foreach (var ccr in ccrlist)
            {
                var reg = ccr.TightRegion.Region;
                var rect = Rectangle.Intersect(new Rectangle(reg.ColumnStart - 1, reg.RowStart - 1, reg.Width + 2, reg.Height + 2), new Rectangle(0, 0, img.Width, img.Height));
                images.Add(img.Clone(rect, img.PixelFormat));
            }
            Parallel.For(0, images.Count, idx =>
            {
                using (var t = images[idx])
                {
                    var result = Image2Helper.GetOcrResult(t, 2);
                    if (result != null)
                    {
                        ccrlist[idx].OcrResult = new ChatColRegion.ColOcrResult(result);
                        QnColRegionOcrCache.Save(ccrlist[idx]);
                    }
                }
            });
        }
    }
}
