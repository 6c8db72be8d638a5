// Stand-in for the maker's ErenLib (not to be had): the name the V2 rule selector uses for the
// blank-text test.
namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        public static bool IsNullOrEmptyOrSpace(this string s) => xIsNullOrEmptyOrSpace(s);
    }
}
