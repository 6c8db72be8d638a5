// Stand-in for the maker's ErenLib (not to be had): string extensions the project calls.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        public static bool xIsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool xIsNullOrEmptyOrSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>Replaces every character that a file name may not hold by '_'.</summary>
        public static string xToFilename(this string s)
        {
            var bad = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                sb.Append(bad.Contains(c) ? '_' : c);
            }
            return sb.ToString();
        }

        public static string xRemoveLineBreak(this string s, string replacement = "")
        {
            return s?.Replace("\r\n", replacement).Replace("\n", replacement).Replace("\r", replacement);
        }

        public static string[] xSplitByComma(this string s, StringSplitOptions opt = StringSplitOptions.None)
        {
            return (s ?? "").Split(new[] { ',', '，' }, opt);
        }

        /// <summary>Full-width (全角) characters to their half-width (半角) forms.</summary>
        public static string xToBanJiao(this string s)
        {
            if (s == null) return null;
            var arr = s.ToCharArray();
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == '\u3000') arr[i] = ' ';
                else if (arr[i] > '\uFF00' && arr[i] < '\uFF5F') arr[i] = (char)(arr[i] - 0xFEE0);
            }
            return new string(arr);
        }

        /// <summary>Half-width, lower case, simplified Chinese, trimmed.</summary>
        public static string xToBanJiaoAndToLowerAndSymplifiedAndTrim(this string s)
        {
            return s == null ? null : ChineseConverter.ToSimplified(s.xToBanJiao().ToLower()).Trim();
        }
    }
}
