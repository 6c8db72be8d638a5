/*
 * Makes sure the OCR dependencies exist under the application's root folder, downloading and
 * unzipping them when they are missing. Init checks for the OCR executable and DLL; if either is
 * absent, InstallSilent clears the old folders, fetches the archive and unzips it, and Init checks
 * again. Only once that check passes does it look for the vcomp140 runtime and fetch it the same
 * way. Download and unzip errors are logged and swallowed, so callers learn the outcome only from
 * Init's return value.
 */
using System;
using System.IO;
using EaseTalk.Common;
using EaseTalk.Util2;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using Microsoft.Win32;

namespace EaseTalk.QnOcr
{
    internal static class OcrInstaller2
    {
        public static bool Init()
        {
            var success = false;
            // InstallSilent catches its own errors, so the second CheckDependency call is what
            // decides success.
            if (!CheckDependency())
            {
                InstallSilent(); 
                success = CheckDependency();
            }
            else success = true;

            // The vcomp140 step does not change the return value; if it fails, the failure is only
            // logged.
            if (success)
            {
                if (!IsVcomp140Installed())
                {
                    InstallVcomp140();
                }
            }

            return success;
        }

        private static void InstallVcomp140()
        {
            try
            {
                Log.Info("安装 Visual C++ 运行库(vcomp140)..");

                var downFile = DownVcomp140();

                if (downFile != null)
                {
                    Zip.UnZipFile(downFile);
                    Log.Info("Visual C++ 运行库(vcomp140) 安装完毕！");
                }
                else
                {
                    Log.Info("Visual C++ 运行库(vcomp140) 下载失败！请手动下载安装！");
                    // This throw is caught by the handler below, so it only routes the failure
                    // into the error log and never leaves the method.
                    throw new Exception("Visual C++ 运行库下载失败！请手动下载安装！");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                Log.Error("安装 Visual C++ 运行库(vcomp140) 失败！请手动下载安装！原因：" + ex.Message);
            }
        }

        private static string DownVcomp140()
        {
            var fileName = "vcomp140.zip";
            var savePath = Path.Combine(OcrInstallDirectory, fileName);
            var url = CommonFileDownloader.GetDownloadUrl(fileName);
            // Expected archive size in bytes, handed to the downloader along with the URL.
            var fileSize = 82607;

            var success = CommonFileDownloader.DownFile(url, savePath, fileSize, false);

            return success ? savePath : null;
        }

        /// <summary>
        /// 检查vcomp140是否安装
        /// </summary>
        /// <returns></returns>
        private static bool IsVcomp140Installed()
        {
            // This file sits inside the ocr folder that DeleteOldChinese removes, so a fresh
            // dependency install also drops vcomp140, and Init then downloads it again.
            var exe = Path.Combine(OcrInstallDirectory, @"vcomp140\vcomp140.dll");
            return File.Exists(exe);
        }

        public static bool CheckDependency()
        {
            var exe = Path.Combine(OcrInstallRoot, @"ocr\dep\BaiduOcr.exe");
            var dll = Path.Combine(OcrInstallRoot, @"ocr\dep\quick_ocr\QNNet.dll");
            return File.Exists(exe) && File.Exists(dll);
        }

        public static void Test()
        {
            InstallSilent();
        }

        private static string _root = null;

        public static string OcrInstallRoot {
            get
            {
                // The root is computed on first access and cached in _root for every later call.
                if (_root == null)
                {
                    // When running from a bin\Debug folder, the exe folder itself is the root;
                    // otherwise the exe's parent folder is used.
                    if (PathEx.StartUpPathOfExe.EndsWith("bin\\Debug"))
                    {
                        _root = PathEx.StartUpPathOfExe;
                    }
                    else
                    {
                        _root = PathEx.ParentOfExePath;
                    }
                }

                return _root;
            }
        }

        private static void InstallSilent()
        {
            try
            {
                Log.Info("下载识图依赖..");

                // Old folders are removed before the download, so the new archive is unzipped
                // without stale files.
                DeleteOldChinese();
                var downFile = DownLoadSilent();

                if (downFile != null)
                {
                    Zip.UnZipFile(downFile);
                    Log.Info("依赖下载解压完毕！");
                }
                else
                {
                    Log.Info("依赖文件下载失败！请尝试重启软件安装！");
                    throw new Exception("依赖文件下载失败！请尝试重启软件安装！");
                }

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                Log.Error("识图依赖安装失败！原因：" + ex.Message);
            }
        }


        private static string DownLoadSilent()
        {
            var fileName = "BaiduOcr.zip";
            var savePath = Path.Combine(OcrInstallRoot, fileName);
            var url = CommonFileDownloader.GetDownloadUrl(fileName);
            var fileSize = 96877085;

            var success = CommonFileDownloader.DownFile(url, savePath, fileSize, true);

            return success ? savePath : null;
        }

        private static string OcrInstallDirectory => Path.Combine(OcrInstallRoot, "ocr");

        /// <summary>
        /// 先删除掉之前的dep目录以及ocr目录
        /// </summary>
        private static void DeleteOldChinese()
        {
            var innerDir = Path.Combine(OcrInstallRoot, @"ocr\dep");
            var outterDir = Path.Combine(OcrInstallRoot, "ocr");
            DirectoryEx.DeleteIfExist(innerDir, true);
            // The outer folder is deleted recursively, which also covers the inner one if the
            // first delete left it in place.
            DirectoryEx.DeleteIfExist(outterDir, true);
        }
    }

}
