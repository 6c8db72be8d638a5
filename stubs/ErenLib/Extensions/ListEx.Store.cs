// Stand-in for the maker's ErenLib (not to be had): collection extensions the store and its
// tree accessor call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>The items joined by sep; skipNullOrEmpty leaves out null and empty items.</summary>
        public static string xToString<T>(this IEnumerable<T> items, string sep = ",", bool skipNullOrEmpty = false)
        {
            var texts = items.xSafeForEach().Select(x => x?.ToString());
            return string.Join(sep, skipNullOrEmpty ? texts.Where(s => !string.IsNullOrEmpty(s)) : texts);
        }

        /// <summary>Takes the matching items out of the list and returns them.</summary>
        public static List<T> xRemove<T>(this List<T> list, Predicate<T> pred)
        {
            var removed = list.FindAll(pred);
            list.RemoveAll(pred);
            return removed;
        }

        public static void xAddOrUpdateMany<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> other)
        {
            foreach (var kv in other.xSafeForEach()) dict[kv.Key] = kv.Value;
        }
    }
}
