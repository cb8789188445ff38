using System.Collections.Generic;

namespace PridaNix.Collections
{
    /// <summary>
    /// Raised with the collection and the entry that was added or removed.
    /// </summary>
    public delegate void LockingDictionaryEvent<TKey, TValue>(LockingDictionary<TKey, TValue> collection, TKey key, TValue value);

    /// <summary>
    /// A dictionary that can be shared between threads. Keys and Values are snapshots, so they can
    /// be walked while other threads add and remove; events are raised outside the lock.
    /// </summary>
    public class LockingDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> lookup = new Dictionary<TKey, TValue>();
        private readonly object syncLock = new object();

        public event LockingDictionaryEvent<TKey, TValue> Added;
        public event LockingDictionaryEvent<TKey, TValue> Removed;

        public int Count
        {
            get
            {
                lock (syncLock)
                {
                    return lookup.Count;
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (syncLock)
                {
                    return lookup[key];
                }
            }
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                lock (syncLock)
                {
                    return new List<TKey>(lookup.Keys);
                }
            }
        }

        public IEnumerable<TValue> Values
        {
            get
            {
                lock (syncLock)
                {
                    return new List<TValue>(lookup.Values);
                }
            }
        }

        /// <summary>
        /// Throws, as Dictionary does, when the key is already present.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            lock (syncLock)
            {
                lookup.Add(key, value);
            }

            if (Added != null)
            {
                Added(this, key, value);
            }
        }

        /// <summary>
        /// Empties the dictionary, raising Removed for each entry.
        /// </summary>
        public void Clear()
        {
            List<KeyValuePair<TKey, TValue>> entries;
            lock (syncLock)
            {
                entries = new List<KeyValuePair<TKey, TValue>>(lookup);
                lookup.Clear();
            }

            foreach (var entry in entries)
            {
                if (Removed != null)
                {
                    Removed(this, entry.Key, entry.Value);
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (syncLock)
            {
                return lookup.ContainsKey(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (syncLock)
            {
                return lookup.TryGetValue(key, out value);
            }
        }
    }
}
