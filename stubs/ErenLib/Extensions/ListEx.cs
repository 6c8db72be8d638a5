// Stand-in for the maker's ErenLib (not to be had): null-safe collection extensions the project calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        public static int xCount<T>(this IEnumerable<T> items)
        {
            return items == null ? 0 : items.Count();
        }

        public static bool xIsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>Enumerates nothing for null.</summary>
        public static IEnumerable<T> xSafeForEach<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        /// <summary>Copy of count items from start (0: the whole list); count -1 copies to the end.</summary>
        public static List<T> xCopy<T>(this List<T> list, int start = 0, int count = -1)
        {
            if (count < 0) count = list.Count - start;
            return list.GetRange(start, count);
        }

        public static List<T> xGetRange<T>(this List<T> list, int start)
        {
            return list.GetRange(start, list.Count - start);
        }

        /// <summary>Shallow copy of the list.</summary>
        public static List<T> xClone<T>(this List<T> list)
        {
            return list == null ? null : new List<T>(list);
        }

        public static T xLast<T>(this List<T> list)
        {
            return list.xIsNullOrEmpty() ? default : list[list.Count - 1];
        }

        public static void xAddRange<T>(this ICollection<T> col, IEnumerable<T> items)
        {
            foreach (var item in items.xSafeForEach()) col.Add(item);
        }

        public static bool xTryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dict, TKey key)
        {
            return dict.TryRemove(key, out _);
        }
    }
}
