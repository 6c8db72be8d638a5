// Stand-in for the maker's ErenLib (not to be had): list helpers of the chat screenshot reading.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>Removes the last item; an empty list is left as it is.</summary>
        public static void xRemoveLast<T>(this List<T> list)
        {
            if (list.Count > 0) list.RemoveAt(list.Count - 1);
        }

        /// <summary>A new list holding the items; null gives an empty list.</summary>
        public static List<T> Create<T>(IEnumerable<T> items)
        {
            return items == null ? new List<T>() : new List<T>(items);
        }
    }
}
