using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>What the knowledge importer and the knowledge panel do with an entry's image.</summary>
    static partial class GoodsKnowledgeImageHelper
    {
        /// <summary>The local full name of a stored image, fetched from the server when it is not here; null when it cannot be had.</summary>
        public static string GetImageFullNameFromRight(string partFn) => DownloadToCache(partFn);

        /// <summary>
        /// The image name an entry keeps after its image changed: a new file replaces the old image
        /// (under a new name); no new file leaves the entry without an image.
        /// </summary>
        public static string CheckAndUpdateImage(string newFullFn, string oldPartFn)
        {
            if (string.IsNullOrEmpty(newFullFn))
            {
                DeleteImage(oldPartFn);
                return null;
            }
            return ReplaceImage(oldPartFn, newFullFn);
        }

        /// <summary>Drops the local copy of an entry's image; an empty name does nothing.</summary>
        public static void DeleteImage(string partFn)
        {
            if (!string.IsNullOrEmpty(partFn))
            {
                FileEx.TryDelete(GetFullPath(partFn));
            }
        }

        public static void ShowImageAsync(string partFn, System.Windows.Controls.Image img) => ShowImage(partFn, img);

        public static void ShowImageAsync(string partFn, System.Action<System.Windows.Media.Imaging.BitmapImage> onLoaded) => ShowImage(partFn, onLoaded);

        /// <summary>Adds the picture file as the entry's new image (the old one, when given, is dropped); the new image name.</summary>
        public static string SaveImageFile(string fullFn, string oldPartFn) => ReplaceImage(oldPartFn, fullFn);
    }
}
