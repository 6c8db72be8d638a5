// Stand-in for the maker's ErenLib (not to be had): collection extensions of the robot.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ErenLib.Extensions
{
    public static partial class ListEx
    {
        /// <summary>True when both lists hold equal items in the same order (or both are null).</summary>
        public static bool xEquals<T>(this List<T> list, List<T> other)
        {
            if (list == null || other == null) return list == other;
            return list.SequenceEqual(other);
        }

        /// <summary>Removes the items that match and returns them.</summary>
        public static List<T> xRemove<T>(this List<T> list, Predicate<T> match)
        {
            var removed = list.FindAll(match);
            list.RemoveAll(match);
            return removed;
        }

        /// <summary>Removes every item from the index on.</summary>
        public static void xRemoveFromIndex<T>(this List<T> list, int index)
        {
            if (index < list.Count) list.RemoveRange(index, list.Count - index);
        }

        /// <summary>Adds to the list the items of other that it does not hold yet.</summary>
        public static void xUnion<T>(this List<T> list, IEnumerable<T> other)
        {
            if (list == null || other == null) return;
            foreach (var item in other)
            {
                if (!list.Contains(item)) list.Add(item);
            }
        }

        /// <summary>Takes the items that match out of the bag, and returns the same bag.</summary>
        public static ConcurrentBag<T> xRemoveAll<T>(this ConcurrentBag<T> bag, Func<T, bool> match)
        {
            var kept = new List<T>();
            while (bag.TryTake(out var item))
            {
                if (!match(item)) kept.Add(item);
            }
            foreach (var item in kept) bag.Add(item);
            return bag;
        }

        public static TValue xTryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default)
        {
            return dict.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static TValue xTryGetValueAndCreateIfNotExist<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, Func<TValue> create)
        {
            if (!dict.TryGetValue(key, out var value))
            {
                value = create();
                dict[key] = value;
            }
            return value;
        }

        public static bool xNotEmpty<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            if (items != null) set.UnionWith(items);
        }

        /// <summary>Puts item in place of the first item that matches, or adds it when none does.</summary>
        public static void xReplaceFirstMatch<T>(this List<T> list, T item, Predicate<T> match)
        {
            int i = list.FindIndex(match);
            if (i >= 0) list[i] = item;
            else list.Add(item);
        }
    }
}
