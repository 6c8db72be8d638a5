// Stand-in for the maker's ErenLib (not to be had): the non-empty test of a sequence.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>Not null and holding at least one item.</summary>
        public static bool xIsNotNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return !items.xIsNullOrEmpty();
        }
    }
}
