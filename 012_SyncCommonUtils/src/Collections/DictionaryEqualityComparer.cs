/*
 * Static shortcuts over DictionaryEqualityComparer<TKey, TValue>.Default, so both the key and
 * value types are inferred from the arguments. The shared default instance compares entry values
 * with EqualityComparer<TValue>.Default and handles keys with each dictionary's own key comparer.
 */
namespace Sync.Common.Utils.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// Dictionary methods for <see cref="DictionaryEqualityComparer{TKey, TValue}"/> instantiation.
    /// </summary>
    public static class DictionaryEqualityComparer
    {
        /// <summary>
        /// Returns a hash code for the specified dictionary.
        /// </summary>
        /// <typeparam name="TKey">Type of the keys in the specified dictionary.</typeparam>
        /// <typeparam name="TValue">Type of the values in the specified dictionary.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>
        /// A hash code for the specified dictionary.
        /// </returns>
        public static int GetHashCode<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            // Two dictionaries holding the same entries hash alike regardless of insertion order;
            // null and empty dictionaries both hash to 0.
            return DictionaryEqualityComparer<TKey, TValue>.Default.GetHashCode(dictionary);
        }

        /// <summary>
        /// Determines whether the specified dictionaries are equal.
        /// </summary>
        /// <typeparam name="TKey">Type of the keys in the specified dictionary.</typeparam>
        /// <typeparam name="TValue">Type of the values in the specified dictionary.</typeparam>
        /// <param name="dictionary1">The first dictionary to compare.</param>
        /// <param name="dictionary2">The second dictionary to compare.</param>
        /// <returns>
         /// True if the specified dictionaries are equal; otherwise, false.
        /// </returns>
        public static bool Equals<TKey, TValue>(Dictionary<TKey, TValue> dictionary1, Dictionary<TKey, TValue> dictionary2)
        {
            // Equal means the same count and, for every key of the first dictionary, a matching
            // key in the second with an equal value.
            return DictionaryEqualityComparer<TKey, TValue>.Default.Equals(dictionary1, dictionary2);
        }
    }
}
