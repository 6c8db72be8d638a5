// Stand-in for the maker's ErenLib (not to be had): random pick of the V2 smart answers.
using System.Collections.Generic;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>One item picked at random; default (null) for a null or empty list.</summary>
        public static T xRandomSelectOneItem<T>(this IList<T> items)
        {
            if (items == null || items.Count == 0) return default(T);
            return items[RandomEx.Rand.Next(items.Count)];
        }
    }
}
