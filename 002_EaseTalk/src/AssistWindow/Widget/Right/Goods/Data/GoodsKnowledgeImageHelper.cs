/*
 * Exposes image operations for goods knowledge entries as static methods. Each method passes its
 * arguments straight to one shared SynableImageHelper, built for the GoodsKnowledgeImage transfer
 * type, and returns that helper's result unchanged. No other state is kept here, so any caching,
 * naming, upload or display behavior comes from that helper.
 */
using System;
using EaseTalkClientServerShare;
using System.Windows.Media.Imaging;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using EaseTalk.AssistWindow.Widget.Right;
using EaseTalk.Common.Trivial;
using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// 商品知识库图片处理
    /// </summary>
    static partial class GoodsKnowledgeImageHelper
    {
        /// <summary>
        /// Created once, on first use of the class, and shared by every method below. The file type
        /// passed here decides which category of transferred files all of these calls act on.
        /// </summary>
        static SynableImageHelper _helper=new SynableImageHelper(TransferFileTypeEnum.GoodsKnowledgeImage);

        #region 高层次-同名内容同步
        /// <summary>
        /// 检查文件更新并下载最新版本
        /// </summary>
        /// <param name="localNameFn">客户端本地的文件名，不是通过NameHelper转换过的文件名</param>
        /// <returns>是否检查过会下载 或 正在下载</returns>
        public static bool CheckAndDonwloadFile(string localNameFn, string serverNameFn)
        {
            return _helper.CheckAndDonwloadFile(localNameFn, serverNameFn);
        }

        internal static string DownloadToCache(string serverFileName)
        {
            return _helper.DownloadToCache(serverFileName);
        }
        #endregion

        #region 中层次-内容CRUD
        public static string ReplaceImage(string originFile,string replaceToFile)
        {
            return _helper.ReplaceImage(originFile, replaceToFile);
        }

        /// <summary>
        /// 总是创建唯一文件名
        /// </summary>
        /// <returns>创建好的全文件名</returns>
        public static string AddNewImage(string fullFn)
        {
            // Unlike ReplaceImage, this takes no existing file to replace. The returned name is
            // the one to store on the entry.
            return _helper.AddNewImage(fullFn);
        }
        #endregion

        #region 低层次-取文件名、取全路径、上传、下载与显示图片
        public static string GetFullPath(string partFn)
        {
            return _helper.GetFullPath(partFn);
        }

        public static void ShowImage(string partFn, Action<BitmapImage> onLoaded)
        {
            _helper.ShowImage(partFn, onLoaded);
        }

        public static void ShowImage(string partFn, Image img)
        {
            _helper.ShowImage(partFn, img);
        }

        public static void UploadImage(string partFn)
        {
            _helper.UploadImage(partFn);
        }

        /// <summary>
        /// Called by GoodsKnowledgeManager.UploadImageIfServerHaveNot for each stored entry that
        /// has an ImgFileName.
        /// </summary>
        internal static void UploadImageIfServerHaveNot(string partFn)
        {
            _helper.UploadImageIfServerHaveNot(partFn);
        }
        #endregion
    }
}
