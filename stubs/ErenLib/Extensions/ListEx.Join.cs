// Stand-in for the maker's ErenLib (not to be had): collecting a sequence into a set.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        public static HashSet<T> xToHashSet<T>(this IEnumerable<T> items)
        {
            return new HashSet<T>(items.xSafeForEach());
        }
    }
}
