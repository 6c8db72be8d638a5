using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EaseTalk.Net.Api;
using EaseTalk.Net.FileTransfer;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;

namespace EaseTalk.Common.Trivial
{
    /// <summary>
    /// Images kept both on this machine and on the product server under one file name: locally in
    /// the data folder's subfolder named after the transfer file type, on the server in that
    /// type's folder. The image helpers of the goods knowledge and of the rule answers each hold
    /// one, bound to their type.
    /// </summary>
    public class SynableImageHelper
    {
        private readonly TransferFileTypeEnum _fileType;

        public SynableImageHelper(TransferFileTypeEnum fileType)
        {
            _fileType = fileType;
        }

        #region 本地路径
        /// <summary>The local full path of an image name (only its file-name part counts).</summary>
        public string GetFullPath(string partFn)
        {
            return Path.Combine(PathEx.GetSubDirOfData(_fileType.ToString()), Path.GetFileName(partFn));
        }

        /// <summary>The local cache path of an image given by its server name or download url.</summary>
        public string GetRealCachePath(string downurl)
        {
            return GetFullPath(downurl);
        }

        /// <summary>The still PNG shown for an image (the first frame of a gif), made once beside its cache file.</summary>
        public string GetWaitingPngPath(string gifFn)
        {
            string cache = GetRealCachePath(gifFn);
            string png = Path.ChangeExtension(cache, ".png");
            if (!File.Exists(png))
            {
                using (var img = System.Drawing.Image.FromFile(cache))
                {
                    img.Save(png, ImageFormat.Png);
                }
            }
            return png;
        }

        /// <summary>Whether the cached copy of downurl was written later than the file at path.</summary>
        public bool IsCacheVersionNewer(string path, string downurl)
        {
            string cache = GetRealCachePath(downurl);
            return File.Exists(cache) && (!File.Exists(path) || File.GetLastWriteTimeUtc(cache) > File.GetLastWriteTimeUtc(path));
        }
        #endregion

        #region 增删
        /// <summary>Copies the file in under a new unique name and uploads it in the background.</summary>
        /// <returns>the new image name</returns>
        public string AddNewImage(string fullFn)
        {
            string partFn = Guid.NewGuid().ToString("N") + Path.GetExtension(fullFn);
            File.Copy(fullFn, GetFullPath(partFn));
            Task.Factory.StartNew(() => UploadImage(partFn));
            return partFn;
        }

        /// <summary>Drops the local copy of the old image and adds the new file under a new name.</summary>
        public string ReplaceImage(string originFile, string replaceToFile)
        {
            if (!string.IsNullOrEmpty(originFile))
            {
                FileEx.TryDelete(GetFullPath(originFile));
            }
            return AddNewImage(replaceToFile);
        }

        /// <summary>Copies a file into the cache under its own name.</summary>
        public void CopyImageIntoCache(string fn)
        {
            string cache = GetRealCachePath(fn);
            if (Path.GetFullPath(fn) != Path.GetFullPath(cache))
            {
                File.Copy(fn, cache, true);
            }
        }

        /// <summary>Deletes the cached image and its still PNG.</summary>
        public void RemoveOldAndInnearCache(string waiwangdownurl)
        {
            string cache = GetRealCachePath(waiwangdownurl);
            FileEx.TryDelete(cache);
            FileEx.TryDelete(Path.ChangeExtension(cache, ".png"));
        }
        #endregion

        #region 上传与下载
        public void UploadImage(string partFn)
        {
            FileUploader.Upload(GetFullPath(partFn), _fileType);
        }

        /// <summary>Uploads the local image when the server has no file of its name and type.</summary>
        public void UploadImageIfServerHaveNot(string partFn)
        {
            if (File.Exists(GetFullPath(partFn)) && !DownCommandApi.IsImageExistOnServer(Path.GetFileName(partFn), _fileType.ToString()))
            {
                UploadImage(partFn);
            }
        }

        /// <summary>
        /// Names never change their content (new images get new names), so an image missing here
        /// is the only one to fetch: the server's serverNameFn is downloaded in the background to
        /// the local name.
        /// </summary>
        /// <returns>whether a download was started</returns>
        public bool CheckAndDonwloadFile(string localNameFn, string serverNameFn)
        {
            string full = GetFullPath(localNameFn);
            bool ret = !File.Exists(full);
            if (ret)
            {
                Task.Factory.StartNew(() => FileDownloader.Download(full, _fileType, Path.GetFileName(serverNameFn)));
            }
            return ret;
        }

        /// <summary>Downloads the server's image into the cache when it is not here.</summary>
        /// <returns>the local full path, null when the image could not be had</returns>
        public string DownloadToCache(string serverFileName)
        {
            string full = GetFullPath(serverFileName);
            if (!File.Exists(full) && !FileDownloader.Download(full, _fileType))
            {
                full = null;
            }
            return full;
        }

        /// <summary>The path of the picture's still PNG; the picture is first downloaded from url when it is not cached.</summary>
        public string RetrieveCachedWaitingPicPath(string url, string picture)
        {
            string cache = GetRealCachePath(picture);
            if (!File.Exists(cache))
            {
                FileDownloader.Download(cache, _fileType, Path.GetFileName(url));
            }
            return GetWaitingPngPath(cache);
        }
        #endregion

        #region 显示
        /// <summary>Fetches the image off the UI thread when needed, then hands the bitmap (null when not had) to onLoaded on the calling thread.</summary>
        public async void ShowImage(string partFn, Action<BitmapImage> onLoaded)
        {
            string full = await Task.Factory.StartNew(() => DownloadToCache(partFn));
            onLoaded(full == null ? null : LoadBitmap(full));
        }

        public void ShowImage(string partFn, Image img)
        {
            ShowImage(partFn, bm => img.Source = bm);
        }

        public void SetBitmapForRuleImage(string waiwangdownurl, Action<BitmapImage> nAfterGetCacheFilenameCallback)
        {
            ShowImage(waiwangdownurl, nAfterGetCacheFilenameCallback);
        }

        public void SetBitmapForRuleImage(string waiwangdownurl, Image image)
        {
            ShowImage(waiwangdownurl, image);
        }

        /// <summary>The bitmap of the image's still PNG when it has one, else null.</summary>
        public BitmapImage ChkIfHasWaitingPic(string fnpath)
        {
            string png = Path.ChangeExtension(GetRealCachePath(fnpath), ".png");
            return File.Exists(png) ? LoadBitmap(png) : null;
        }

        private static BitmapImage LoadBitmap(string full)
        {
            var bm = new BitmapImage();
            bm.BeginInit();
            // Read at once, so the file is not kept open.
            bm.CacheOption = BitmapCacheOption.OnLoad;
            bm.UriSource = new Uri(full);
            bm.EndInit();
            bm.Freeze();
            return bm;
        }
        #endregion
    }
}
