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
    }
}
