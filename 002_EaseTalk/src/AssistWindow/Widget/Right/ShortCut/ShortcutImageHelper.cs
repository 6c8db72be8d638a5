using System.IO;
using EaseTalk.Common.Trivial;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// 快捷短语图片处理
    /// </summary>
    static class ShortcutImageHelper
    {
        /// <summary>
        /// Every method here forwards to this one instance, so all paths, uploads and downloads use
        /// the ShortcutImage transfer type.
        /// </summary>
        static SynableImageHelper _helper = new SynableImageHelper(TransferFileTypeEnum.ShortcutImage);

        internal static void UploadImageIfServerHaveNot(string partFn)
        {
            _helper.UploadImageIfServerHaveNot(partFn);
        }

        /// <summary>Copies the image found here into dir under its own name; an image not here is skipped.</summary>
        internal static void CopyImageTo(string partFn, string dir)
        {
            string full = _helper.GetFullPath(partFn);
            if (File.Exists(full))
            {
                File.Copy(full, Path.Combine(dir, Path.GetFileName(partFn)), true);
            }
        }

        /// <summary>Copies the image into dir under its own name, fetching it from the server first when it is not here; an image the server lacks too is skipped.</summary>
        internal static void AddLatestImageToRentList(string partFn, string dir)
        {
            string full = _helper.DownloadToCache(partFn);
            if (full != null)
            {
                File.Copy(full, Path.Combine(dir, Path.GetFileName(partFn)), true);
            }
        }

        internal static void PickupTo(string partFn, string dir)
        {
            AddLatestImageToRentList(partFn, dir);
        }
    }
}
