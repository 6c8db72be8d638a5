// Stand-in for the maker's ErenLib (not to be had): comparing two files by content.
using System.IO;
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class FileEx
    {
        /// <summary>Whether both files exist and hold the same bytes.</summary>
        public static bool IsTwoFileEqual(this string fn1, string fn2)
        {
            return File.Exists(fn1) && File.Exists(fn2)
                && new FileInfo(fn1).Length == new FileInfo(fn2).Length
                && File.ReadAllBytes(fn1).SequenceEqual(File.ReadAllBytes(fn2));
        }
    }
}
