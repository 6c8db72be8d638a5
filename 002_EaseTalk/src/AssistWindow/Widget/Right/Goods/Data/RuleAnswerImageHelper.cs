/*
 * Routes operations on images in rule answers to one SynableImageHelper built for the
 * non-goods-rule sending-image transfer type, so every call goes through the same helper instance.
 * Most members forward their arguments unchanged. RetrievePicUID, JudgeIfPictureEqual and the list
 * overload of RemoveOldAndInnearCache combine those forwarded calls with checks for empty input.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ErenLib;
using ErenLib.Extensions;
using System.Windows.Controls;
using EaseTalk.Common.Trivial;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// 规则中图文消息的辅助类
    /// </summary>
    internal static class RuleAnswerImageHelper
    {
        /// <summary>
        /// 底层使用的帮助类，复用代码
        /// </summary>
        private static SynableImageHelper _helper = new SynableImageHelper(EaseTalkClientServerShare.Entity.TransferFileTypeEnum.SendingImageForBrunchNotGoodsRule); 

        public static bool IsCacheVersionNewer(string path, string downurl)
        {
            return _helper.IsCacheVersionNewer(path, downurl);
        }

        /// <summary>
        /// 获取等待动画的对应本地PNG文件
        /// </summary>
        internal static string GetWaitingPngPath(string gifFn)
        {
            return _helper.GetWaitingPngPath(gifFn);
        }


        /// <summary>
        /// 获取图文消息的缓存宣简称
        /// </summary>
        public static string GetRealCachePath(string waiwangdownurl)
        {
            return _helper.GetRealCachePath(waiwangdownurl);
        }

        /// <summary>
        /// This overload hands the loaded bitmap to a callback; the overload taking an Image lets
        /// the helper fill that control instead.
        /// </summary>
        public static void SetBitmapForRuleImage(string waiwangdownurl, Action<BitmapImage> nAfterGetCacheFilenameCallback)
        {
            _helper.SetBitmapForRuleImage(waiwangdownurl, nAfterGetCacheFilenameCallback);
        }

        public static BitmapImage ChkIfHasWaitingPic(string fnpath)
        {
            return _helper.ChkIfHasWaitingPic(fnpath);
        }

        public static void SetBitmapForRuleImage(string waiwangdownurl, Image image)
        {
            _helper.SetBitmapForRuleImage(waiwangdownurl, image);
        }

        public static void RemoveOldAndInnearCache(string waiwangdownurl)
        {
            _helper.RemoveOldAndInnearCache(waiwangdownurl);
        }

        public static string RetrieveCachedWaitingPicPath(string url, string picture)
        {
            return _helper.RetrieveCachedWaitingPicPath(url, picture);
        }

        public static string AddNewImage(string fullFn)
        {
            return _helper.AddNewImage(fullFn);
        }

        internal static void CopyImageIntoCache(string fn)
        {
            _helper.CopyImageIntoCache(fn);
        }

        /// <summary>
        /// 将图文消息处理过一次的缓存文件绝对路径转换为渐些的UID
        /// </summary>
        internal static string RetrievePicUID(string path)
        {
            // A null or empty path returns null without touching the helper. Otherwise the path is
            // mapped through GetWaitingPngPath, and that result is registered with AddNewImage,
            // whose return value becomes the UID.
            string fn = null;
            if (!string.IsNullOrEmpty(path))
            {
                var fnc = GetWaitingPngPath(path);
                fn = AddNewImage(fnc);//将该图文的UID固定，表现这套文件可能下次会用在别的规则可应答中
            }
            return fn;
        }

        /// <summary>
        /// 判断两句图文消息能否视为内容相同
        /// </summary>
        internal static bool JudgeIfPictureEqual(string cacheLatest, string oldPicture)
        {
            // Outcomes: both empty gives true, exactly one empty gives false, and both set
            // compares cached files; for example, "" against null counts as equal, while "a"
            // against null does not.
            bool isEqual = false;

            //优先快速检查
            if (string.IsNullOrEmpty(cacheLatest))
                isEqual = string.IsNullOrEmpty(oldPicture);
            else
            {
                if (string.IsNullOrEmpty(oldPicture))
                    isEqual = false;
                else
                {
                    // Both values are resolved to cache paths before comparing, so two different
                    // URLs count as equal when IsTwoFileEqual finds their cached files equal.
                    var cc = GetRealCachePath(cacheLatest);
                    var oldCache = GetRealCachePath(oldPicture);
                    isEqual = cc.IsTwoFileEqual(oldCache);
                }
            }
            return isEqual;
        }

        internal static void RemoveOldAndInnearCache(List<string> runneddeletepic)
        {
            // A null or empty list returns at once; otherwise each entry is passed unchecked to
            // the single-url overload.
            if (runneddeletepic.xIsNullOrEmpty())//剔除空的（可能来自于无图文消息）
                return;

            foreach(var each in runneddeletepic)
            {
                RemoveOldAndInnearCache(each);
            }
        }
    }
}
