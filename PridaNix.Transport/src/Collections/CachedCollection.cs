using System.Collections;
using System.Collections.Generic;

namespace PridaNix.Collections
{
    /// <summary>
    /// Raised with the collection and the item that was added or removed.
    /// </summary>
    public delegate void CachedCollectionEvent<T>(CachedCollection<T> collection, T item);

    /// <summary>
    /// A thread-safe collection that is walked through a cached array, rebuilt only after a
    /// change, so enumerating it on every send costs no allocation.
    /// </summary>
    public class CachedCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly object syncLock = new object();
        private T[] cache = new T[0];

        public event CachedCollectionEvent<T> Added;
        public event CachedCollectionEvent<T> Removed;

        public int Count
        {
            get
            {
                lock (syncLock)
                {
                    return items.Count;
                }
            }
        }

        public void Add(T item)
        {
            lock (syncLock)
            {
                items.Add(item);
                cache = items.ToArray();
            }

            if (Added != null)
            {
                Added(this, item);
            }
        }

        public bool Remove(T item)
        {
            lock (syncLock)
            {
                if (!items.Remove(item))
                {
                    return false;
                }

                cache = items.ToArray();
            }

            if (Removed != null)
            {
                Removed(this, item);
            }

            return true;
        }

        public bool Contains(T item)
        {
            lock (syncLock)
            {
                return items.Contains(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)cache).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
