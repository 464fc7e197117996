// Stand-in for Wintellect PowerCollections' Set<T> (the library is not served by a registry):
// an unordered collection without duplicates, with the members the project calls.
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    public class Set<T> : ICollection<T>, ICollection
    {
        private readonly HashSet<T> items;

        public Set() { items = new HashSet<T>(); }
        public Set(IEnumerable<T> collection) { items = new HashSet<T>(collection); }

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Returns true when the item was new, as HashSet does; PowerCollections' Set.Add returns
        /// true when an equal item was already there, and replaces it.
        /// </summary>
        public bool Add(T item) { return items.Add(item); }
        void ICollection<T>.Add(T item) { items.Add(item); }
        public void AddMany(IEnumerable<T> collection) { items.UnionWith(collection); }
        public bool Remove(T item) { return items.Remove(item); }
        public bool Contains(T item) { return items.Contains(item); }
        public void Clear() { items.Clear(); }
        public T[] ToArray() { var a = new T[items.Count]; items.CopyTo(a); return a; }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        void ICollection.CopyTo(System.Array array, int index) { foreach (T item in items) array.SetValue(item, index++); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return items; } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
