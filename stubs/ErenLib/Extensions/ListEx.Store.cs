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

        public static void xAddOrUpdateMany<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> other)
        {
            foreach (var kv in other.xSafeForEach()) dict[kv.Key] = kv.Value;
        }
    }
}
