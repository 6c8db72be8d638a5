// Stand-in for the maker's ErenLib (not to be had): more of Cache, as the robot's rule finder
// calls it.
using System;
using System.Collections.Generic;

namespace ErenLib.Collection
{
    public partial class Cache<TKey, TValue>
    {
        /// <summary>lifetime tunes the maker's cache (entry lifetime); this stand-in keeps only the capacity bound.</summary>
        public Cache(int capacity, int lifetime) : this(capacity)
        {
        }

        /// <summary>Without useCache the factory always runs and its result replaces the cached one.</summary>
        public TValue GetValue(TKey key, Func<TValue> factory, bool useCache)
        {
            if (useCache) return GetValue(key, factory);
            var v = factory();
            this[key] = v;
            return v;
        }

        public void Clear()
        {
            lock (_lock)
            {
                _dict.Clear();
                _order.Clear();
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_lock) return _dict.ContainsKey(key);
        }

        /// <summary>Drops every entry whose value matches.</summary>
        public void RemoveItems(Func<TValue, bool> match)
        {
            lock (_lock)
            {
                foreach (var key in new List<TKey>(_dict.Keys))
                {
                    if (match(_dict[key])) _dict.Remove(key);
                }
            }
        }
    }
}
