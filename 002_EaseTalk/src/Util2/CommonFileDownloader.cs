using System;
using System.IO;
using EaseTalk.Common;
using ErenLib;
using ErenLib.Net;

namespace EaseTalk.Util2
{
    /// <summary>
    /// Downloads the program's extra packages (e.g. the OCR engine) from the product's download
    /// server (Params.DownloadRoot).
    /// </summary>
    internal static class CommonFileDownloader
    {
        /// <summary>The address of the file on the download server.</summary>
        public static string GetDownloadUrl(string fileName)
        {
            return new Uri(new Uri(Params.DownloadRoot), fileName).ToString();
        }

        /// <summary>
        /// Downloads the file to savePath and checks it has the expected size; false when the
        /// download fails or the size differs. Unless reuseIfComplete is false, a file already
        /// there with the expected size is kept and not downloaded again.
        /// </summary>
        public static bool DownFile(string url, string savePath, int fileSize, bool reuseIfComplete)
        {
            try
            {
                if (reuseIfComplete && File.Exists(savePath) && new FileInfo(savePath).Length == fileSize) return true;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(savePath)));
                var tmp = savePath + ".down";
                NetUtil.DownFile(url, tmp, fileSize);
                if (new FileInfo(tmp).Length != fileSize)
                {
                    Log.Error($"下载文件大小不符：{url}，{new FileInfo(tmp).Length} != {fileSize}", nameof(CommonFileDownloader));
                    File.Delete(tmp);
                    return false;
                }
                if (File.Exists(savePath)) File.Delete(savePath);
                File.Move(tmp, savePath);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(CommonFileDownloader), url);
                return false;
            }
        }
    }
}
