// Stand-in for the maker's ErenLib (not to be had): character helpers the project calls.
namespace ErenLib.Extensions
{
    public static class CharEx
    {
        /// <summary>A white-space character (a space, tab, full-width space...).</summary>
        public static bool xIsSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }
    }
}
