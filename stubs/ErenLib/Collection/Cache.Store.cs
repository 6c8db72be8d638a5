// Stand-in for the maker's ErenLib (not to be had): more of Cache, as the store and its option
// reader call it.
using System;
using System.Collections.Generic;

namespace ErenLib.Collection
{
    public partial class Cache<TKey, TValue>
    {
        /// <summary>The second and third arguments tune the maker's cache (entry lifetime,
        /// key comparer); this stand-in keeps only the capacity bound.</summary>
        public Cache(int capacity, int lifetime, IEqualityComparer<TKey> comparer) : this(capacity)
        {
        }

        public bool Remove(TKey key)
        {
            lock (_lock) return _dict.Remove(key);
        }

        /// <summary>The cached value, or the factory's result, which is then cached.</summary>
        public TValue GetValue(TKey key, Func<TValue> factory)
        {
            if (TryGetValue(key, out var v)) return v;
            v = factory();
            this[key] = v;
            return v;
        }
    }
}
