// Stand-in for the maker's ErenLib (not to be had): number parsing that falls back to a default.
namespace ErenLib.Misc
{
    public static partial class ConvertEx
    {
        /// <summary>The text as an int, or defaultValue when it is not one.</summary>
        public static int ToInt32Safe(string text, int defaultValue)
        {
            return int.TryParse(text, out var value) ? value : defaultValue;
        }
    }
}
