// Stand-in for the maker's ErenLib (not to be had): string extensions of the robot's pattern
// parser (escapes, braces) and of the word splitter.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>True when the text is a whole number (an optional sign and digits only).</summary>
        public static bool xIsInteger(this string s)
        {
            return long.TryParse(s?.Trim(), System.Globalization.NumberStyles.AllowLeadingSign, null, out _);
        }

        /// <summary>True when the regular expression matches somewhere in the text.</summary>
        public static bool xIsMatch(this string s, string pattern)
        {
            return s != null && System.Text.RegularExpressions.Regex.IsMatch(s, pattern);
        }

        public static string xTrimIfEndWith(this string s, string end)
        {
            return s != null && end != null && s.EndsWith(end) ? s.Substring(0, s.Length - end.Length) : s;
        }

        public static string xRemoveLastChar(this string s)
        {
            return string.IsNullOrEmpty(s) ? s : s.Substring(0, s.Length - 1);
        }

        /// <summary>Whether the character at index is c and is not escaped by an odd run of escape characters before it.</summary>
        public static bool xIsNotEscapedCharacter(this string s, int index, char c, char escape)
        {
            if (index < 0 || index >= s.Length || s[index] != c) return false;
            int n = 0;
            for (int i = index - 1; i >= 0 && s[i] == escape; i--) n++;
            return n % 2 == 0;
        }

        /// <summary>Index of the first unescaped occurrence of value at or after start, or -1.</summary>
        public static int xIndexOfConsiderEscape(this string s, string value, int start, char escape)
        {
            for (int i = s.IndexOf(value, start); i >= 0; i = s.IndexOf(value, i + 1))
            {
                if (s.xIsNotEscapedCharacter(i, value[0], escape)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Index of the unescaped '}' that closes a '{' just before start, counting nested braces,
        /// or -1.
        /// </summary>
        public static int xIndexOfRightBrace(this string s, int start, char escape)
        {
            int depth = 0;
            for (int i = start; i < s.Length; i++)
            {
                if (s.xIsNotEscapedCharacter(i, '{', escape)) depth++;
                else if (s.xIsNotEscapedCharacter(i, '}', escape))
                {
                    if (depth == 0) return i;
                    depth--;
                }
            }
            return -1;
        }

        public static bool xEndsWithConsiderEscape(this string s, string value, char escape)
        {
            return s.EndsWith(value) && s.xIsNotEscapedCharacter(s.Length - value.Length, value[0], escape);
        }

        public static string xToCsvStringWithoutEscape(this IEnumerable<string> items)
        {
            return items == null ? "" : string.Join(",", items);
        }

        public static bool xIsChinese(this char c)
        {
            return c >= '\u4e00' && c <= '\u9fa5';
        }

        public static bool xIsChineseString(this string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (var c in s)
            {
                if (!c.xIsChinese()) return false;
            }
            return true;
        }

        /// <summary>Writes the text to a temporary file and opens it in Notepad.</summary>
        public static void xShowStringWithNotePad(this string s)
        {
            var fn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(fn, s ?? "");
            Process.Start("notepad.exe", fn);
        }

        /// <summary>Half-width, without the control characters and spaces (below code 33), lower case.</summary>
        public static string xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower(this string s)
        {
            if (s == null) return null;
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (var c in s.xToBanJiao())
            {
                if (c >= 33) sb.Append(c);
            }
            return sb.ToString().ToLower();
        }

        /// <summary>The trimmed text; null gives "".</summary>
        public static string xTrimEvenIfNull(string s)
        {
            return s == null ? "" : s.Trim();
        }
    }
}
