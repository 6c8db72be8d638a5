// Stand-in for the maker's ErenLib (not to be had): dictionary look-ups with a fallback value.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static partial class DictionaryEx
    {
        /// <summary>The value under key, or defaultValue when the key is absent.</summary>
        public static TValue xTryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
        {
            return dict.TryGetValue(key, out var v) ? v : defaultValue;
        }
    }
}
