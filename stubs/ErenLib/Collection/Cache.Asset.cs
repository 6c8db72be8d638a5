// Stand-in for the maker's ErenLib (not to be had): more of Cache, as the asset images call it.
namespace ErenLib.Collection
{
    public partial class Cache<TKey, TValue>
    {
        /// <summary>Without a capacity the cache keeps every entry.</summary>
        public Cache() : this(int.MaxValue)
        {
        }
    }
}
