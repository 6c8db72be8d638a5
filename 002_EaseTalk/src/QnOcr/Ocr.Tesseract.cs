using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace EaseTalk.QnOcr
{
    partial class Ocr
    {
        /// <summary>
        /// Recognizes each image with the pooled simplified-Chinese engines, in parallel; the
        /// results are in the images' order. The images are disposed.
        /// </summary>
        private static List<OcrResult> OcrColumnOfRowParallel(List<Bitmap> imagelist)
        {
            var results = new OcrResult[imagelist.Count];
            Parallel.For(0, imagelist.Count, idx =>
            {
                using (var bmp = imagelist[idx])
                using (var chiOcr = ChiSimRowOcr.WaitForQueue())
                {
                    results[idx] = chiOcr.Process(bmp);
                }
            });
            return results.ToList();
        }
    }
}
