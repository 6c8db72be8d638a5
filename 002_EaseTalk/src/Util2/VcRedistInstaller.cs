using System;
using System.Diagnostics;
using System.IO;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Util2
{
    /// <summary>
    /// Installs the Visual C++ runtime that the OCR engine under the OCR server needs, from the
    /// redistributable shipped beside the program, when the system lacks it.
    /// </summary>
    internal static class VcRedistInstaller
    {
        const string RedistFileName = "vc_redist.x86.exe";
        static bool _isStarted = false;

        /// <summary>Runs the shipped redistributable silently once per process if vcruntime140.dll is missing.</summary>
        public static void InstallVc()
        {
            try
            {
                if (_isStarted || IsVcInstalled()) return;
                var setup = PathEx.GetFileNameUnderExeDir(RedistFileName);
                if (!File.Exists(setup)) setup = Path.Combine(PathEx.ParentOfExePath, RedistFileName);
                if (!File.Exists(setup))
                {
                    Log.Info("未找到Visual C++ 运行库安装包：" + RedistFileName);
                    return;
                }
                _isStarted = true;
                Log.Info("安装 Visual C++ 运行库..");
                Process.Start(new ProcessStartInfo(setup, "/install /quiet /norestart") { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(VcRedistInstaller), nameof(InstallVc));
            }
        }

        static bool IsVcInstalled()
        {
            var sysDir = Environment.Is64BitOperatingSystem
                ? Environment.GetFolderPath(Environment.SpecialFolder.SystemX86)
                : Environment.SystemDirectory;
            return File.Exists(Path.Combine(sysDir, "vcruntime140.dll"));
        }
    }
}
