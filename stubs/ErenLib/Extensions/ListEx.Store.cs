// Stand-in for the maker's ErenLib (not to be had): collection extensions the store's sync check
// calls.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        public static void xAddOrUpdateMany<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> other)
        {
            foreach (var kv in other.xSafeForEach()) dict[kv.Key] = kv.Value;
        }
    }
}
