// Stand-in for the maker's ErenLib (not to be had): string tests and keys.
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>Non-empty and every character a digit 0-9.</summary>
        public static bool xIsAllNumberChar(this string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }

        /// <summary>One key made of the parts, joined with '|'.</summary>
        public static string CreateKey(params object[] parts)
        {
            return string.Join("|", parts);
        }
    }
}
