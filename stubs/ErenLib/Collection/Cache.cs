// Stand-in for the maker's ErenLib (not to be had): a bounded dictionary that drops the oldest
// entries once it holds more than its capacity.
using System;
using System.Collections.Generic;

namespace ErenLib.Collection
{
    public partial class Cache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> _order = new Queue<TKey>();
        private readonly object _lock = new object();

        public Cache(int capacity)
        {
            _capacity = capacity;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_lock) return _dict.TryGetValue(key, out value);
        }

        public TValue this[TKey key]
        {
            // A key not held gives the type's default (null), as the callers test for.
            get { lock (_lock) return _dict.TryGetValue(key, out var value) ? value : default; }
            set
            {
                lock (_lock)
                {
                    if (!_dict.ContainsKey(key)) _order.Enqueue(key);
                    _dict[key] = value;
                    while (_dict.Count > _capacity && _order.Count > 0) _dict.Remove(_order.Dequeue());
                }
            }
        }
    }
}
