/*
 * Thread-safe set built on ConcurrentDictionary, using the keys as members and ignoring the
 * values. The ICollection methods and the Try* methods differ on conflicts: Add throws on a
 * duplicate while TryAdd returns false.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace Sync.Desktop.Core.Common.Threading
{
    [Serializable]
    public class ConcurrentSet<T> : ICollection<T>
    {
        /// <summary>
        /// The bool value is always false; only the keys matter.
        /// </summary>
        private readonly ConcurrentDictionary<T, bool> dict;

        #region Constructors

        public ConcurrentSet()
        {
            dict = new ConcurrentDictionary<T, bool>();
        }

        public ConcurrentSet(IEqualityComparer<T> comparer)
        {
            dict = new ConcurrentDictionary<T, bool>(comparer);
        }
        #endregion

        #region Implementation of ICollection<T>

        public int Count
        {
            get { return dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            ((ICollection<KeyValuePair<T, bool>>)dict).Add(new KeyValuePair<T, bool>(item, false));
        }

        public void Clear()
        {
            dict.Clear();
        }

        public bool Contains(T item)
        {
            return dict.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Keys is a snapshot, so the copy reflects the set at the moment it was taken.
            dict.Keys.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot of the keys, so items added or removed during enumeration are
            // not seen.
            return dict.Keys.GetEnumerator();
        }

        public bool Remove(T item)
        {
            // The pair removal matches key and value; every stored value is false, so this removes
            // any present item and returns false when absent.
            return ((ICollection<KeyValuePair<T, bool>>)dict).Remove(new KeyValuePair<T, bool>(item, false));
        }
        #endregion

        #region Methods

        public bool TryAdd(T item)
        {
            return dict.TryAdd(item, false);
        }

        public bool TryRemove(T item)
        {
            bool value;
            // The removed value is discarded; only whether the item was present matters.
            return dict.TryRemove(item, out value);
        }

        #endregion

        #region IEnumerable implementation
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
