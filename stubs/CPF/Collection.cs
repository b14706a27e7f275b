// Stand-in for CPF (served by no registry): the list type CPF's properties hold, which tells its
// owner when it changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CPF
{
    public class Collection<T> : IList<T>, IList, INotifyCollectionChanged
    {
        private readonly List<T> items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count { get { return items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get { return items[index]; }
            set
            {
                items[index] = value;
                Changed();
            }
        }

        public void Add(T value)
        {
            items.Add(value);
            Changed();
        }

        public void AddRange(IEnumerable<T> values)
        {
            items.AddRange(values);
            Changed();
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            Changed();
        }

        public bool Remove(T value)
        {
            bool removed = items.Remove(value);
            if (removed) Changed();
            return removed;
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Changed();
        }

        public void Clear()
        {
            items.Clear();
            Changed();
        }

        public bool Contains(T value) { return items.Contains(value); }

        public int IndexOf(T value) { return items.IndexOf(value); }

        public T Find(Predicate<T> match) { return items.Find(match); }

        public bool Exists(Predicate<T> match) { return items.Exists(match); }

        public void Sort(Comparison<T> comparison)
        {
            items.Sort(comparison);
            Changed();
        }

        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        private void Changed()
        {
            NotifyCollectionChangedEventHandler h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        int IList.Add(object value) { Add((T)value); return items.Count - 1; }
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
    }
}
