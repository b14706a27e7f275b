// Stand-in for ESBasic (served by no registry): the sorted collections and collection helpers that DataRabbit and the client call.
using System;
using System.Collections.Generic;

namespace ESBasic.Collections
{
    /// <summary>
    /// A map kept in key order; adding an existing key replaces its value.
    /// </summary>
    [Serializable]
    public partial class SortedArray<TKey, TVal> where TKey : IComparable
    {
        private SortedList<TKey, TVal> list = new SortedList<TKey, TVal>();

        public int Count
        {
            get { return this.list.Count; }
        }

        public TVal this[TKey key]
        {
            get { return this.list[key]; }
        }

        public void Add(TKey key, TVal val)
        {
            this.list[key] = val;
        }

        public bool ContainsKey(TKey key)
        {
            return this.list.ContainsKey(key);
        }

        public IEnumerable<TKey> GetAllKeyList()
        {
            return new List<TKey>(this.list.Keys);
        }

        public TVal[] GetGreater(TKey key, bool includeEqual)
        {
            return this.Select(delegate(TKey k) { int c = k.CompareTo(key); return c > 0 || (includeEqual && c == 0); });
        }

        public TVal[] GetSmaller(TKey key, bool includeEqual)
        {
            return this.Select(delegate(TKey k) { int c = k.CompareTo(key); return c < 0 || (includeEqual && c == 0); });
        }

        public TVal[] GetByKeyScope(TKey min, bool includeMin, TKey max, bool includeMax)
        {
            return this.Select(delegate(TKey k) { return InScope(k, min, includeMin, max, includeMax); });
        }

        public TVal[] GetValNotInKeyScope(TKey min, TKey max)
        {
            return this.Select(delegate(TKey k) { return !InScope(k, min, true, max, true); });
        }

        public List<TVal> GetByKeys(IEnumerable<TKey> keys)
        {
            List<TVal> result = new List<TVal>();
            foreach (TKey key in keys)
            {
                TVal val;
                if (this.list.TryGetValue(key, out val))
                {
                    result.Add(val);
                }
            }
            return result;
        }

        public List<TVal> GetValNotInKeys(IEnumerable<TKey> keys)
        {
            HashSet<TKey> excluded = new HashSet<TKey>(keys);
            return new List<TVal>(this.Select(delegate(TKey k) { return !excluded.Contains(k); }));
        }

        private static bool InScope(TKey k, TKey min, bool includeMin, TKey max, bool includeMax)
        {
            int low = k.CompareTo(min);
            int high = k.CompareTo(max);
            return (low > 0 || (includeMin && low == 0)) && (high < 0 || (includeMax && high == 0));
        }

        private TVal[] Select(Predicate<TKey> match)
        {
            List<TVal> result = new List<TVal>();
            foreach (KeyValuePair<TKey, TVal> pair in this.list)
            {
                if (match(pair.Key))
                {
                    result.Add(pair.Value);
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// A set kept in order: an element already present is not added again.
    /// </summary>
    [Serializable]
    public partial class SortedArray<T> where T : IComparable
    {
        private SortedSet<T> set = new SortedSet<T>();

        public int Count
        {
            get { return this.set.Count; }
        }

        public void Add(T t)
        {
            this.set.Add(t);
        }
    }

    public static partial class CollectionConverter
    {
        /// <summary>
        /// A new list of the items; an empty list for null.
        /// </summary>
        public static List<T> CopyAllToList<T>(IEnumerable<T> source)
        {
            return source == null ? new List<T>() : new List<T>(source);
        }

        public static T[] ConvertListToArray<T>(IList<T> list)
        {
            if (list == null)
            {
                return null;
            }
            T[] array = new T[list.Count];
            list.CopyTo(array, 0);
            return array;
        }
    }

    public static partial class CollectionHelper
    {
        /// <summary>
        /// count items from startIndex, fewer where the array ends first.
        /// </summary>
        public static T[] GetPart<T>(T[] source, int startIndex, int count)
        {
            if (source == null || startIndex >= source.Length)
            {
                return new T[0];
            }
            int len = Math.Min(count, source.Length - startIndex);
            T[] part = new T[len];
            Array.Copy(source, startIndex, part, 0, len);
            return part;
        }
    }
}
