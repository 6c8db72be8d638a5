// Stand-in for the maker's ErenLib (not to be had): dictionary look-ups called through the class name.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static class DictionaryEx
    {
        /// <summary>The value under key, or defaultValue when there is none.</summary>
        public static TValue xTryGetValue<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            return dict.xTryGetValue(key, defaultValue);
        }
    }
}
