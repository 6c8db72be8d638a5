// Stand-in for the maker's ErenLib (not to be had): more of Cache, as the chat window automators
// call it.
namespace ErenLib.Collection
{
    public partial class Cache<TKey, TValue>
    {
        /// <summary>renew tunes the maker's cache (whether a hit renews the entry's lifetime); this stand-in keeps no lifetime.</summary>
        public bool TryGetValue(TKey key, out TValue value, bool renew)
        {
            return TryGetValue(key, out value);
        }
    }
}
