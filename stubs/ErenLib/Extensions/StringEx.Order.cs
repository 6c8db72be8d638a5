// Stand-in for the maker's ErenLib (not to be had): money and weight text as the order tab shows it.
namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>A decimal number without its trailing zeros: "12.50" gives "12.5", "10.00" gives "10"; text without a point is kept.</summary>
        public static string xRemoveUselessZeroAfterPoint(this string s)
        {
            if (string.IsNullOrEmpty(s) || s.IndexOf('.') < 0) return s;
            return s.TrimEnd('0').TrimEnd('.');
        }
    }
}
