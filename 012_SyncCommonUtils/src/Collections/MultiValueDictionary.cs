using System;
using System.Collections.Generic;
using System.Linq;

namespace Sync.Common.Utils.Collections
{
    /// <summary>
    /// Dictionary which maps each key to a list of values.
    /// </summary>
    /// <typeparam name="TKey">Type of keys.</typeparam>
    /// <typeparam name="TValue">Type of values.</typeparam>
    public class MultiValueDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> dictionary;

        public MultiValueDictionary()
            : this(EqualityComparer<TKey>.Default)
        {
        }

        public MultiValueDictionary(IEqualityComparer<TKey> comparer)
        {
            this.dictionary = new Dictionary<TKey, List<TValue>>(comparer);
        }

        public void AddValue(TKey key, TValue value)
        {
            List<TValue> values;
            if (!this.dictionary.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                this.dictionary.Add(key, values);
            }

            values.Add(value);
        }

        /// <summary>
        /// Removes the values of the key that match the predicate, and the key once it has no values left.
        /// </summary>
        public void RemoveValuesWhere(TKey key, Predicate<TValue> match)
        {
            List<TValue> values;
            if (this.dictionary.TryGetValue(key, out values))
            {
                values.RemoveAll(match);
                if (values.Count == 0)
                {
                    this.dictionary.Remove(key);
                }
            }
        }

        public IEnumerable<TValue> GetValuesOrEmpty(TKey key)
        {
            List<TValue> values;
            return this.dictionary.TryGetValue(key, out values) ? values.ToArray() : Enumerable.Empty<TValue>();
        }

        public bool TryGetValues(TKey key, out IEnumerable<TValue> values)
        {
            List<TValue> list;
            var found = this.dictionary.TryGetValue(key, out list);
            values = found ? list.ToArray() : null;
            return found;
        }
    }
}
