// Stand-in for the maker's ErenLib (not to be had): more of Cache, as the logistics tab reads it.
namespace ErenLib.Collection
{
    public partial class Cache<TKey, TValue>
    {
        /// <summary>value gets the held entry, or defaultValue when the key is not held.</summary>
        public bool TryGetValue(TKey key, ref TValue value, TValue defaultValue = default)
        {
            bool found = TryGetValue(key, out var v);
            value = found ? v : defaultValue;
            return found;
        }
    }
}
