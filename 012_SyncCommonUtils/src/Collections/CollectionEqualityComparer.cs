/*
 * Static shortcuts that forward to CollectionEqualityComparer<T>.Default, letting the compiler
 * infer the element type from the arguments instead of the caller naming it. Because
 * object.Equals(object, object) is also reachable through this class name, a call whose element
 * type can't be inferred, for example one with two untyped nulls, binds to that method instead of
 * the generic one.
 */
namespace Sync.Common.Utils.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// Collection methods for <see cref="CollectionEqualityComparer{T}"/> instantiation.
    /// </summary>
    public static class CollectionEqualityComparer
    {
        /// <summary>
        /// Returns a hash code for the specified collection
        /// </summary>
        /// <typeparam name="T">Type of the elements in the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <returns>
        /// A hash code for the specified collection.
        /// </returns>
        public static int GetHashCode<T>(ICollection<T> collection)
        {
            // T is inferred from the argument, so any ICollection<T> can be passed without naming
            // its element type.
            return CollectionEqualityComparer<T>.Default.GetHashCode(collection);
        }

        /// <summary>
        /// Determines whether the specified collections are equal.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the collection.</typeparam>
        /// <param name="collection1">The first collection to compare.</param>
        /// <param name="collection2">The second collection to compare.</param>
        /// <returns>
        /// True if the specified collections are equal; otherwise, false.
        /// </returns>
        public static bool Equals<T>(ICollection<T> collection1, ICollection<T> collection2)
        {
            return CollectionEqualityComparer<T>.Default.Equals(collection1, collection2);
        }
    }
}
