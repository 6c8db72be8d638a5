// Stand-in for the maker's ErenLib (not to be had): the size test of a file.
using System.IO;

namespace ErenLib.Extensions
{
    public static partial class FileEx
    {
        /// <summary>Whether the file is longer than kb kilobytes (1024 bytes each).</summary>
        public static bool IsFileLengthMoreKB(this string fn, int kb)
        {
            return new FileInfo(fn).Length > kb * 1024L;
        }
    }
}
