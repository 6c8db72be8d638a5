// Stand-in for the maker's ErenLib (not to be had): file and folder helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace ErenLib.Extensions
{
    public static partial class FileEx
    {
        public static void ReName(this string src, string dest)
        {
            File.Move(src, dest);
        }

        public static void SaveToFile(string path, string text)
        {
            CreateDirOf(path);
            File.WriteAllText(path, text ?? "", Encoding.UTF8);
        }

        public static void SaveToFile(string path, byte[] data)
        {
            CreateDirOf(path);
            File.WriteAllBytes(path, data);
        }

        public static void SaveToFile(string path, Stream s)
        {
            CreateDirOf(path);
            using (var f = File.Create(path)) s.CopyTo(f);
        }

        public static string TryReadFile(this string path, Encoding enc = null)
        {
            return File.Exists(path) ? File.ReadAllText(path, enc ?? Encoding.UTF8) : null;
        }

        public static void TryDelete(IEnumerable<string> paths)
        {
            foreach (var p in paths) TryDelete(p);
        }

        public static bool TryDelete(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static void CreateDirOf(string path)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
        }
    }

    public static class DirectoryEx
    {
        /// <summary>Creates the folder; with deleteOld an existing one is emptied first.</summary>
        public static void CreateNew(string dir, bool deleteOld)
        {
            if (deleteOld) DeleteIfExist(dir, true);
            Directory.CreateDirectory(dir);
        }

        public static void DeleteIfExist(string dir, bool recursive)
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, recursive);
        }

        /// <summary>Deletes the folder; with wait it retries while a file in it is still held.</summary>
        public static void DeleteC(this string dir, bool recursive = true, bool wait = false)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    DeleteIfExist(dir, recursive);
                    return;
                }
                catch (IOException) when (wait && i < 10)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
