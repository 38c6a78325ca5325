/*
 * Wraps a Dictionary and counts the keys added to it since it was last rebuilt, including keys
 * that were later removed. After every removal, and after Clear, it compares the live count with
 * that addition count. When the live entries fall below a fifth of the additions, it copies them
 * into a new, smaller Dictionary so the old, larger storage can be released. All reads and
 * enumeration go straight to whichever inner dictionary is current at the time of the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Sync.Common.Utils.Collections
{
    /// <summary>
    /// Dictionary wrapper which is able to shrink itself when there are many deletes.
    /// http://bytes.com/topic/net/answers/484873-size-dictionary
    /// </summary>
    /// <typeparam name="TKey">Type of keys.</typeparam>
    /// <typeparam name="TValue">Type of values.</typeparam>
    [Serializable()]
    public class ShrinkableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The starting and smallest capacity of the inner dictionary, and also the number of
        /// additions that must be exceeded before any rebuild happens.
        /// </summary>
        private const int MinimalCapacity = 107;
        private const double MinimalLoadFactor = 0.2;
        private Dictionary<TKey, TValue> innerDictionary = new Dictionary<TKey, TValue>(MinimalCapacity);
        /// <summary>
        /// Only Add and the indexer setter raise this, and a rebuild resets it to Count.
        /// </summary>
        private int additions = 0;

        public int Count
        {
            get
            {
                return innerDictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return innerDictionary.Keys;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                return innerDictionary.Values;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                return innerDictionary[key];
            }
            set
            {
                // Only a new key counts as an addition, so overwriting an existing key leaves the
                // count unchanged.
                if (!innerDictionary.ContainsKey(key))
                {
                    additions++;
                }

                innerDictionary[key] = value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return innerDictionary.GetEnumerator();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            innerDictionary.Clear();
            // Count is now zero, so once additions exceeds 107 this rebuilds to an empty
            // dictionary of capacity 107 and sets additions to zero.
            ShrinkDictionary();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return innerDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)innerDictionary).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // The ICollection form removes an entry only when both the key and the value match.
            bool result = ((ICollection<KeyValuePair<TKey, TValue>>)innerDictionary).Remove(item);
            ShrinkDictionary();
            return result;
        }

        public bool ContainsKey(TKey key)
        {
            return innerDictionary.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            innerDictionary.Add(key, value);
            additions++;
        }

        /// <summary>
        /// Attempts to add a new key value pair value to the dictionary.
        /// </summary>
        /// <param name="key">Key to add.</param>
        /// <param name="value">Value to add.</param>
        /// <returns>Returns false if the key already exists, otherwise the key is added and the method returns true.</returns>
        public bool TryAdd(TKey key, TValue  value)
        {
            // Checking first avoids the exception that Add throws on a duplicate key.
            if (innerDictionary.ContainsKey(key))
                return false;
            
            Add(key, value);
            return true;
        }

        public bool Remove(TKey key)
        {
            bool result = innerDictionary.Remove(key);
            // The shrink check runs even when the key was absent and nothing was removed.
            ShrinkDictionary();
            return result;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return innerDictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Checks if dictionary contains some items. 
        /// </summary>
        /// <returns>Returns true if the dictionary contains some items.</returns>
        public bool Any()
        {
            return this.innerDictionary.Count > 0;
        }

        /// <summary>
        /// Shrinks dictionary - needs to be called after some indefinate sequence of "Remove"s to prevent
        /// memory leaks.
        /// </summary>
        private void ShrinkDictionary()
        {
            // For example, after 1000 additions no rebuild happens until Count drops to 199, which
            // is below 0.2 × 1000 = 200; after the rebuild, additions becomes 199.
            if (Count < MinimalLoadFactor * additions && additions > MinimalCapacity)
            {
                // Capacity never goes below 107, so a nearly empty dictionary keeps the starting
                // size.
                int newCapacity = Count < MinimalCapacity ? MinimalCapacity : Count;
                additions = Count;
                Dictionary<TKey, TValue> newInnerDictionary = new Dictionary<TKey, TValue>(newCapacity);
                foreach (var kvp in innerDictionary)
                {
                    newInnerDictionary.Add(kvp.Key, kvp.Value);
                }

                // Enumerators and Keys or Values collections taken before this swap still refer to
                // the old dictionary and will not see later changes.
                innerDictionary = newInnerDictionary;
            }
        }
    }
}
