// Stand-in for the maker's ErenLib (not to be had): long parsing that falls back to a default.
namespace ErenLib.Misc
{
    public static partial class ConvertEx
    {
        /// <summary>The text as a long, or defaultValue when it is not one.</summary>
        public static long ToInt64Safe(this string text, long defaultValue = 0)
        {
            return long.TryParse(text, out var value) ? value : defaultValue;
        }
    }
}
