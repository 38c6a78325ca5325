/*
 * Treats two objects as equal when a supplied selector returns equal keys for them, and hashes an
 * object by the hash of its key, so the pair stays consistent for use in dictionaries, sets or
 * Distinct. The selector runs on every comparison and hash request, including for null arguments,
 * so it must handle every input it will be given.
 */
namespace Sync.Common.Utils.Collections
{
    using System;
    using System.Collections.Generic;
    using Sync.Common.Contracts;

    /// <summary>
    ///     An equality comparer between the objects that is based on the result of a key selecting function for the elements.
    /// </summary>
    /// <typeparam name="T">Type of the elements to compare.</typeparam>
    /// <typeparam name="TK">Key selector result type.</typeparam>
    public class KeyEqualityComparer<T, TK> : IEqualityComparer<T>
    {
        /// <summary>
        ///     The function which selects a key from an object of given type.
        /// </summary>
        private readonly Func<T, TK> keySelector;

        /// <summary>
        ///     Creates new default instance of KeyEqualityComparer.
        /// </summary>
        /// <param name="keySelector">The function which selects a key based on the source elements.</param>
        public KeyEqualityComparer(Func<T, TK> keySelector)
        {
            Guard.NotNull(keySelector, "keySelector");

            this.keySelector = keySelector;
        }

        /// <summary>
        ///     Checks whether the left and the right sides of the equation are equal.
        /// </summary>
        /// <param name="x">The left part to check.</param>
        /// <param name="y">The right part to check.</param>
        /// <returns><see langword="true" /> if the parts are equal, and <see langword="false" /> otherwise.</returns>
        public bool Equals(T x, T y)
        {
            // Stryker disable all : Conditional operator '==' negation, ExpressionStatement removal
            TK key1 = this.keySelector(x);
            TK key2 = this.keySelector(y);

            // This binds to the static object.Equals(object, object). Two null keys are equal and
            // a single null key is unequal; otherwise key1.Equals(key2) decides. Value-type keys
            // are boxed for the call.
            return Equals(key1, key2);
            // Stryker restore all
        }

        /// <summary>
        ///     This implementation returns the hash code of the selected value.
        /// </summary>
        /// <param name="obj">The value which hash is required.</param>
        /// <returns>The hash code.</returns>
        /// <remarks>
        ///     No additional computation like multiplying by prime numbers.
        /// </remarks>
        public int GetHashCode(T obj)
        {
            // Stryker disable all : ConditionalBoundary '=' negation, ConditionalBoundary '=' negation
            TK key = this.keySelector(obj);
            // For a non-nullable value-type key this test is always false, so only reference keys
            // or nullable keys without a value take the zero branch.
            if (key == null)
            {
                return 0;
            }
            
            return key.GetHashCode();
            // Stryker restore all
        }
    }
}
