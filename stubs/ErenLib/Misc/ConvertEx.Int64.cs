// Stand-in for the maker's ErenLib (not to be had): long parsing.
namespace ErenLib.Misc
{
    public static partial class ConvertEx
    {
        /// <summary>Parses the text into value; false (value unchanged) when it is not a long.</summary>
        public static bool ToInt64(string text, ref long value)
        {
            if (long.TryParse(text, out var parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }
    }
}
