// Stand-in for the maker's ErenLib (not to be had): string helpers of the reply editor's commands.
namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>The text without its leading white space; the end is left as it is.</summary>
        public static string xTrimLeft(this string s)
        {
            return s.TrimStart();
        }
    }
}
