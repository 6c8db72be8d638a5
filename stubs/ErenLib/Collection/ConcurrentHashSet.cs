// Stand-in for the maker's ErenLib (not to be had): a hash set safe for use from several threads.
using System.Collections.Concurrent;

namespace ErenLib.Collection
{
    public class ConcurrentHashSet<T>
    {
        private readonly ConcurrentDictionary<T, byte> _dict = new ConcurrentDictionary<T, byte>();

        public bool Add(T item)
        {
            return _dict.TryAdd(item, 0);
        }

        public bool Remove(T item)
        {
            return _dict.TryRemove(item, out _);
        }

        public bool Contains(T item)
        {
            return _dict.ContainsKey(item);
        }
    }
}
