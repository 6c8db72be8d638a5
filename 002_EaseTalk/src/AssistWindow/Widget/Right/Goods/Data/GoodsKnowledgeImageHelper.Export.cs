using System.IO;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>What the knowledge exporters do with an entry's image.</summary>
    static partial class GoodsKnowledgeImageHelper
    {
        /// <summary>Copies the image (downloaded first when it is not here) into dir under its own name; an image that cannot be had is left out.</summary>
        public static void CopyImageToDir(string partFn, string dir)
        {
            var full = DownloadToCache(partFn);
            if (full != null)
            {
                File.Copy(full, Path.Combine(dir, Path.GetFileName(partFn)), true);
            }
        }
    }
}
