// Stand-in for the maker's ErenLib (not to be had): joining a collection into one text, and
// collecting one into a set.
using System.Collections.Generic;
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>The items joined by separator; ignoreEmpty leaves out null or empty items.</summary>
        public static string xToString<T>(this IEnumerable<T> items, string separator = ",", bool ignoreEmpty = false)
        {
            var texts = items.xSafeForEach().Select(x => x?.ToString());
            if (ignoreEmpty) texts = texts.Where(x => !string.IsNullOrEmpty(x));
            return string.Join(separator, texts);
        }

        public static HashSet<T> xToHashSet<T>(this IEnumerable<T> items)
        {
            return new HashSet<T>(items.xSafeForEach());
        }
    }
}
