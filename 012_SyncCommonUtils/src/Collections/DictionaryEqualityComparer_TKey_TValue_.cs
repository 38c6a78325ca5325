/*
 * Compares dictionaries by content: they are equal when they hold the same key-value pairs, in
 * whatever order the pairs were added, and they are hashed consistently with that rule. Keys are
 * looked up and hashed through the dictionaries' own key comparers, while values go through the
 * element comparer given at construction, which defaults to EqualityComparer<TValue>.Default. One
 * default instance per key and value type pair is created once and shared through Default.
 */
namespace Sync.Common.Utils.Collections
{
    using System.Collections.Generic;
    using Sync.Common.Contracts;

    /// <summary>
    ///     Dictionary equality comparer provides the functionality to check whether two
    ///     <see cref="Dictionary{TKey,TValue}" /> instances are same and calculate their hash codes.
    /// </summary>
    /// <typeparam name="TKey">Type of the key entries.</typeparam>
    /// <typeparam name="TValue">Type of the value entries.</typeparam>
    /// <remarks>
    ///     Note that the structure of the dictionary is ignored and two dictionaries are same
    ///     when they contain the same entries. The order of the entries is not important.
    /// </remarks>
    public sealed class DictionaryEqualityComparer<TKey, TValue> : IEqualityComparer<Dictionary<TKey, TValue>>
    {
        /// <summary>
        ///     A default <see cref="DictionaryEqualityComparer{TKey,TValue}" /> instance which expects
        ///     dictionaries with default <see cref="IEqualityComparer{T}" /> instances.
        /// </summary>
        private static readonly DictionaryEqualityComparer<TKey, TValue> DefaultInstance =
            new DictionaryEqualityComparer<TKey, TValue>(EqualityComparer<TValue>.Default);

        /// <summary>
        ///     <see cref="IEqualityComparer{T}" /> instance which will be used to compare the content
        ///     of the dictionaries.
        /// </summary>
        private readonly IEqualityComparer<TValue> elementComparer;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DictionaryEqualityComparer{TKey,TValue}" /> which
        ///     work with dictionaries with default <see cref="IEqualityComparer{T}" /> for the dictionary
        ///     entry values.
        /// </summary>
        public DictionaryEqualityComparer()
            : this(EqualityComparer<TValue>.Default)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DictionaryEqualityComparer{TKey,TValue}" />.
        /// </summary>
        /// <param name="elementComparer">
        ///     The <see cref="IEqualityComparer{T}" /> instance which
        ///     will be used to compare the dictionary values.
        /// </param>
        public DictionaryEqualityComparer(IEqualityComparer<TValue> elementComparer)
        {
            // A null comparer is rejected, so Equals and GetHashCode never need to check it.
            Guard.NotNull(elementComparer, "elementComparer");

            this.elementComparer = elementComparer;
        }

        /// <summary>
        ///     Gets a default <see cref="DictionaryEqualityComparer{TKey,TValue}" /> instance which expects
        ///     dictionaries with default <see cref="IEqualityComparer{T}" /> instances.
        /// </summary>
        public static DictionaryEqualityComparer<TKey, TValue> Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        ///     Gets a value indicating whether the specified dictionaries are equal.
        /// </summary>
        /// <param name="dictionary1">The first dictionary to compare.</param>
        /// <param name="dictionary2">The second dictionary to compare.</param>
        /// <returns>
        ///     True if the specified dictionaries are equal; otherwise, false.
        /// </returns>
        public bool Equals(Dictionary<TKey, TValue> dictionary1, Dictionary<TKey, TValue> dictionary2)
        {
            // Reference check first: the same instance, or two nulls, are equal without looking at
            // any entries.
            if (dictionary1 == dictionary2)
            {
                return true;
            }

            if (dictionary1 == null || dictionary2 == null)
            {
                return false;
            }

            // Different counts settle the answer early. With equal counts and the same key
            // comparer on both sides, finding every key of the first dictionary in the second is
            // enough to show that the key sets match.
            if (dictionary1.Count != dictionary2.Count)
            {
                return false;
            }

            foreach (KeyValuePair<TKey, TValue> kvp in dictionary1)
            {
                var dictionary2Value = default(TValue);
                // The lookup uses dictionary2's key comparer.
                if (!dictionary2.TryGetValue(kvp.Key, out dictionary2Value))
                {
                    return false;
                }

                // Values are compared with elementComparer: for example, {"a": 1} and {"a": 1} are
                // equal, while {"a": 1} and {"a": 2} are not.
                if (!this.elementComparer.Equals(kvp.Value, dictionary2Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Gets the hash code of the specified dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns>
        ///     A hash code for the specified dictionary.
        /// </returns>
        public int GetHashCode(Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                // Null hashes to 0, the same as an empty dictionary, which keeps it consistent
                // with Equals treating two nulls as equal.
                return 0;
            }

            // The entry hashes are combined in an order independent way,
            // so that same dictionaries will produce same hash codes.
            int hashCode = 0;
            foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
            {
                // Note that we don't want same hashes for entries ([1,2] and [2,1])...
                int entryHashCode = dictionary.Comparer.GetHashCode(kvp.Key);
                // Addition binds tighter than XOR, so this is (keyHash * 129) XOR valueHash. For
                // key hash 1 and value hash 2 that gives 129 ^ 2 = 131, while key hash 2 and value
                // hash 1 gives 258 ^ 1 = 259. With the default comparer, a null value contributes
                // 0.
                entryHashCode = (entryHashCode << 7) + entryHashCode ^ this.elementComparer.GetHashCode(kvp.Value);
                // XOR is commutative, so the order in which entries are enumerated doesn't change
                // the result.
                hashCode ^= entryHashCode;
            }

            return hashCode;
        }
    }
}
