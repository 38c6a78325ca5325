/*
 * Looks up a dictionary key, falling back to a caller-chosen value when absent.
 */
using System.Collections.Generic;

namespace Sync.Common.Utils.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            // A single TryGetValue lookup, so a missing key never throws KeyNotFoundException.
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
