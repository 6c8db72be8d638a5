// Stand-in for the maker's ErenLib (not to be had): the text the V2 smart answers compare answers by.
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>The text without white space and punctuation (null stays null).</summary>
        public static string xRemoveSpaceAndPunctuationChars(this string s)
        {
            return s == null ? null : new string(s.Where(c => !char.IsWhiteSpace(c) && !char.IsPunctuation(c)).ToArray());
        }
    }
}
