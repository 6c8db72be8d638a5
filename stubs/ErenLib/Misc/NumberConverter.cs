// Stand-in for the maker's ErenLib (not to be had): finds the number written at a place of a text.
using System.Text.RegularExpressions;

namespace ErenLib.Misc
{
    public static class NumberConverter
    {
        private static readonly Regex ArabicNumber = new Regex(@"\G-?(\d+(\.\d+)?|\.\d+)");
        private static readonly Regex ArabicOrChineseNumber = new Regex(@"\G(-?(\d+(\.\d+)?|\.\d+)|[零一二三四五六七八九十百千万亿两]+)");

        /// <summary>
        /// The number that starts exactly at index ("12", "3.5", ".5", "-2"; with
        /// includeChineseNumber also "十二"), or "" when none starts there.
        /// </summary>
        public static string GetNumberString(string text, int index, bool includeChineseNumber)
        {
            if (text == null || index < 0 || index >= text.Length) return "";
            var m = (includeChineseNumber ? ArabicOrChineseNumber : ArabicNumber).Match(text, index);
            return m.Success ? m.Value : "";
        }
    }
}
