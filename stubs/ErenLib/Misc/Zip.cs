// Stand-in for the maker's ErenLib (not to be had): zip helpers over DotNetZip, optionally with a
// password (ZipCrypto), for the server envelope and for file packs.
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;

namespace ErenLib.Misc
{
    public static class Zip
    {
        private const string EntryName = "data";

        /// <summary>Zips the text as one entry, encrypted with the password when one is given.</summary>
        public static byte[] ZipStringToByteArray(string text, string password, bool compress, int level)
        {
            using (var zip = new ZipFile(Encoding.UTF8))
            using (var ms = new MemoryStream())
            {
                zip.CompressionLevel = compress ? (CompressionLevel)level : CompressionLevel.None;
                if (!string.IsNullOrEmpty(password)) zip.Password = password;
                zip.AddEntry(EntryName, Encoding.UTF8.GetBytes(text ?? ""));
                zip.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Reads the first entry of a zip held in the stream as UTF-8 text.</summary>
        public static string UnZipFromMemoryStream(MemoryStream ms, string password)
        {
            using (var zip = ZipFile.Read(ms))
            using (var outMs = new MemoryStream())
            {
                var entry = zip.Entries.First();
                if (string.IsNullOrEmpty(password)) entry.Extract(outMs);
                else entry.ExtractWithPassword(outMs, password);
                return Encoding.UTF8.GetString(outMs.ToArray());
            }
        }

        /// <summary>Zips one file into the temp folder under the given zip name; the entry takes the zip's
        /// name with the extension "ex", which the lock-pack download looks for ("x.img" in "part1.zip" is
        /// "part1.ex"). Returns the zip's path.</summary>
        public static string ZipOneFile(string srcFile, string zipName)
        {
            var zipPath = Path.Combine(Extensions.PathEx.TmpPath, zipName);
            if (File.Exists(zipPath)) File.Delete(zipPath);
            using (var zip = new ZipFile(Encoding.UTF8))
            {
                zip.AddEntry(Path.GetFileNameWithoutExtension(zipName) + ".ex", File.ReadAllBytes(srcFile));
                zip.Save(zipPath);
            }
            return zipPath;
        }

        /// <summary>Extracts every entry, overwriting, into toDir (default: the zip's own folder).</summary>
        public static void UnZipFile(string zipFile, string toDir = null, string password = null)
        {
            toDir = toDir ?? Path.GetDirectoryName(Path.GetFullPath(zipFile));
            using (var zip = ZipFile.Read(zipFile))
            {
                if (!string.IsNullOrEmpty(password)) zip.Password = password;
                zip.ExtractAll(toDir, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
