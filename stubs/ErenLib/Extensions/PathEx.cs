// Stand-in for the maker's ErenLib (not to be had): the program's folders and path helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ErenLib.Extensions
{
    public static class PathEx
    {
        /// <summary>Folder of the running exe, ending in a separator.</summary>
        public static string StartUpPathOfExe => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

        /// <summary>Parent folder of the exe's folder, ending in a separator.</summary>
        public static string ParentOfExePath => Path.GetDirectoryName(StartUpPathOfExe.TrimEnd('\\', '/')) + Path.DirectorySeparatorChar;

        /// <summary>The user data folder (Data beside the exe's folder), ending in a separator.</summary>
        public static string DataDir => EnsureDir(Path.Combine(ParentOfExePath, "Data"));

        public static string TmpPath => EnsureDir(Path.Combine(ParentOfExePath, "Tmp"));

        public static string DeskTopPath => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>Name of the log file: "debug" for a debug build, else "release".</summary>
        public static string AmDebug =>
            Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(DebuggableAttribute), false).OfType<DebuggableAttribute>().Any(a => a.IsJITTrackingEnabled) == true ? "debug" : "release";

        public static string GetFileNameUnderExeDir(string name) => Path.Combine(StartUpPathOfExe, name);

        public static string GetFilenameUnderAppDataDir(string name) => Path.Combine(DataDir, name);

        public static string GetSubDirOfData(this string sub) => EnsureDir(Path.Combine(DataDir, sub));

        public static string GetTmpFileName(string ext = null) => Path.Combine(TmpPath, Guid.NewGuid().ToString("N") + (ext ?? ".tmp"));

        /// <summary>The last n sections of a path, with or without its extension.</summary>
        public static string GetRightSectionOfPath(this string path, bool withExtension, int n = 1)
        {
            var parts = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (!withExtension && parts.Length > 0) parts[parts.Length - 1] = Path.GetFileNameWithoutExtension(parts[parts.Length - 1]);
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts.Skip(Math.Max(0, parts.Length - n)));
        }

        /// <summary>"a.txt" becomes "a_20240102-030405.txt".</summary>
        public static string AppendBackupTime(this string path)
        {
            var dir = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + Path.GetExtension(path);
            return string.IsNullOrEmpty(dir) ? name : Path.Combine(dir, name);
        }

        public static void OpenParentFolderAndSelectFileOrDir(string path)
        {
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }

        private static string EnsureDir(string dir)
        {
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }
    }
}
