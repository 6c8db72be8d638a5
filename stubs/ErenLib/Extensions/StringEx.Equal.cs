// Stand-in for the maker's ErenLib (not to be had): text comparison where null and "" are the same.
namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>Equal text; null and "" count as equal.</summary>
        public static bool xIsEqual(this string a, string b)
        {
            return (a ?? "") == (b ?? "");
        }
    }
}
