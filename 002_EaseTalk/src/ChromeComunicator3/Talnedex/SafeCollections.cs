/*
 * Thread-safe wrappers around Dictionary and List, plus two helpers that take the first element of
 * a sequence. Each SafeDict and SafeList method holds a lock for the whole underlying operation.
 * Every instance locks the single object in SynObj.Obj, so operations on different collections
 * also wait on each other. The Keys and Values getters copy the dictionary under that lock and
 * return the copy's collections, so callers can enumerate them without holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ChromeComunicator3.Talnedex {
    class SafeDict<TK, TV> {
        Dictionary<TK, TV> _dict;
        /// <summary>
        /// Taken from SynObj.Obj in the constructor, so an instance keeps the object it saw at
        /// construction even if SynObj.Obj is later replaced.
        /// </summary>
        object _synobj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(TK key, TV value) {
            lock (_synobj)
            {
                _dict[key] = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(TK key) {
            lock (_synobj)
            {
                return _dict.ContainsKey(key);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(TK key) {
            lock (_synobj)
            {
                // Removing a missing key does nothing and does not throw.
                if (_dict.ContainsKey(key)) _dict.Remove(key);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TV Get(TK key) {
            lock (_synobj)
            {
                // Uses the dictionary indexer, so a missing key throws KeyNotFoundException; use a
                // TryGet overload when the key may be absent.
                return _dict[key];
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TV TryGet(TK key, TV defaultValue) {
            // Returns defaultValue when the key is absent. The check and the read share one lock,
            // so no other thread can remove the key between them.
            TV d = defaultValue;
            lock (_synobj)
            {
                if(_dict.ContainsKey(key))
                {
                    d = _dict[key];
                }
            }
            return d;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGet(TK key, out TV value) {
            lock (_synobj)
            {
                // When false is returned, value is default(TV), for example 0 for int or null for
                // a class.
                value = default(TV);
                bool bFound = false;
                if(_dict.ContainsKey(key))
                {
                    bFound = true;
                    value = _dict[key];
                }
                return bFound;
            }
        }

        public int Count {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_synobj)
                {
                    return _dict.Count;
                }
            }
        }

        public Dictionary<TK, TV>.ValueCollection Values {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_synobj)
                {
                    // Copies the dictionary while locked. The returned ValueCollection belongs to
                    // the copy, so later Set or Remove calls do not change it and enumerating it
                    // cannot fail on concurrent updates.
                    return new Dictionary<TK, TV>(_dict).Values;
                }
            }
        }

        public Dictionary<TK, TV>.KeyCollection Keys {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_synobj)
                {
                    // A snapshot of the keys at the time of the call, taken from a copy just as
                    // Values does.
                    return new Dictionary<TK, TV>(_dict).Keys;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryRemove(TK key, out TV value) {
            value = default(TV);
            bool bFound = false;
            // Lookup and removal share one lock, so when several callers race to remove the same
            // key, only one of them receives its value.
            lock (_synobj)
            {
                if(_dict.ContainsKey(key))
                {
                    value = _dict[key];
                    _dict.Remove(key);
                    bFound = true;
                }
            }
            return bFound;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SafeDict() {
            _dict = new Dictionary<TK, TV>(); _synobj = SynObj.Obj;
        }
    }
    
    class SafeList<T> {
        List<T> _list;
        object _synobj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(T item) {
            lock (_synobj)
            {
                _list.Add(item);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(T item) {
            lock (_synobj)
            {
                // List.Remove drops only the first item that compares equal; later duplicates
                // stay.
                _list.Remove(item);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T[] ToArray() {
            lock (_synobj)
            {
                // Returns a new array, a snapshot taken under the lock.
                return _list.ToArray();
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SafeList() {
            _list = new List<T>(); _synobj = SynObj.Obj;
        }
    }
    
    public static class SynObj {
        /// <summary>
        /// Lock object shared by every SafeDict and SafeList instance.
        /// </summary>
        public static object Obj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static SynObj() {
            Obj = new Object();
        }
    }
    
    class Util {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T FirstOrDefaultItem<T>(IEnumerable<T> items) {
            // Returns default(T) for an empty sequence, such as null for reference types.
            // Otherwise it returns the first item, stopping after one step of enumeration.
            T result; result = default(T);
            foreach (T o in items)
            {
                result = o;
                break;
            }
            return result;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T FirstItem<T>(IEnumerable<T> items) {
            foreach (T a in items)
            {
                return a;
            }
            // Reached only when items yields nothing.
            throw new Exception(StringTable.Get(34));
        }
    }
}
