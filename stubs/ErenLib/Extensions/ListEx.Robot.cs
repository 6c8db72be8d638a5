// Stand-in for the maker's ErenLib (not to be had): collection extensions of the robot.
using System.Collections.Generic;
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>The items joined by the separator; with skipEmpty, empty items are left out.</summary>
        public static string xToString(this IEnumerable<string> items, string separator, bool skipEmpty)
        {
            return string.Join(separator, skipEmpty ? items.Where(x => !string.IsNullOrEmpty(x)) : items);
        }
    }
}
