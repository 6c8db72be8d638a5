// Stand-in for the maker's ErenLib (not to be had): finds the items whose key holds a given text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ErenLib.Misc
{
    public class StringMatcher<T>
    {
        private readonly bool _ignoreCase;
        private readonly List<KeyValuePair<string, T>> _items = new List<KeyValuePair<string, T>>();

        public StringMatcher(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;
        }

        public void Add(string key, T item)
        {
            if (key == null) return;
            lock (_items) _items.Add(new KeyValuePair<string, T>(_ignoreCase ? key.ToLower() : key, item));
        }

        /// <summary>Removes every key of the items that match.</summary>
        public void Remove(Predicate<T> match)
        {
            lock (_items) _items.RemoveAll(kv => match(kv.Value));
        }

        /// <summary>The distinct items with a key that contains the text, shortest key first.</summary>
        public List<T> GetEntityWithKeyContains(string text)
        {
            if (text == null) return new List<T>();
            if (_ignoreCase) text = text.ToLower();
            lock (_items)
            {
                return _items.Where(kv => kv.Key.Contains(text)).OrderBy(kv => kv.Key.Length).Select(kv => kv.Value).Distinct().ToList();
            }
        }
    }
}
