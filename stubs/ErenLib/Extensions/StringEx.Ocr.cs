// Stand-in for the maker's ErenLib (not to be had): string helpers of the OCR chat reading.
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>The text without its white-space characters.</summary>
        public static string xRemoveSpaceChars(this string s)
        {
            return new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>How many times c occurs in s.</summary>
        public static int xCountOfChar(this string s, char c)
        {
            return s.Count(x => x == c);
        }

        /// <summary>
        /// Index of the nth occurrence of c at or after start (n counts from 1; n below 1 counts as 1);
        /// -1 when there are fewer.
        /// </summary>
        public static int xIndexOfChar(this string s, char c, int start, int nth)
        {
            int idx = start - 1;
            for (int i = 0; i < (nth < 1 ? 1 : nth); i++)
            {
                idx = idx + 1 < s.Length ? s.IndexOf(c, idx + 1) : -1;
                if (idx < 0) return -1;
            }
            return idx;
        }

        /// <summary>s with value inserted at index.</summary>
        public static string xInsert(this string s, int index, string value)
        {
            return s.Insert(index, value);
        }

        /// <summary>
        /// True when at least minMatchCharCount characters of s equal the character of other at the
        /// same position (OCR replaces misread characters one for one).
        /// </summary>
        public static bool xIsMostlyMatch(this string s, string other, int minMatchCharCount)
        {
            if (s == null || other == null) return false;
            int n = 0;
            for (int i = 0; i < s.Length && i < other.Length; i++)
            {
                if (s[i] == other[i]) n++;
            }
            return n >= minMatchCharCount;
        }
    }
}
