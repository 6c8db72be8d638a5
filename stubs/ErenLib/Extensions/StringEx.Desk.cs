// Stand-in for the maker's ErenLib (not to be had): string helpers of the reply editor's commands
// and of the shortcut lock.
using System;
using System.IO;
using System.Security.Cryptography;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>The text without its leading white space; the end is left as it is.</summary>
        public static string xTrimLeft(this string s)
        {
            return s.TrimStart();
        }

        /// <summary>The MD5 of the content of the file named fn, as 32 lower-case hex digits.</summary>
        public static string CalcFileMD5(this string fn)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fn))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
