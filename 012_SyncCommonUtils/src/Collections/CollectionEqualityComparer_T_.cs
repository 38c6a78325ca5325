namespace Sync.Common.Utils.Collections
{
    using System.Collections.Generic;
    using System.Linq;
    using Sync.Common.Contracts;

    /// <summary>
    ///     Compares collections by content: two collections are equal when they hold the same elements,
    ///     each as many times, in any order.
    /// </summary>
    /// <typeparam name="T">Type of the elements.</typeparam>
    public sealed class CollectionEqualityComparer<T> : IEqualityComparer<ICollection<T>>
    {
        private static readonly CollectionEqualityComparer<T> DefaultInstance =
            new CollectionEqualityComparer<T>(EqualityComparer<T>.Default);

        /// <summary>
        ///     Comparer of the elements.
        /// </summary>
        private readonly IEqualityComparer<T> elementComparer;

        public CollectionEqualityComparer(IEqualityComparer<T> elementComparer)
        {
            Guard.NotNull(elementComparer, "elementComparer");

            this.elementComparer = elementComparer;
        }

        /// <summary>
        ///     Gets a default instance which compares the elements with <see cref="EqualityComparer{T}.Default" />.
        /// </summary>
        public static CollectionEqualityComparer<T> Default
        {
            get { return DefaultInstance; }
        }

        public bool Equals(ICollection<T> collection1, ICollection<T> collection2)
        {
            if (ReferenceEquals(collection1, collection2))
            {
                return true;
            }

            if (collection1 == null || collection2 == null || collection1.Count != collection2.Count)
            {
                return false;
            }

            // Each element must occur as many times in both collections.
            return collection1.All(x => collection1.Count(y => this.elementComparer.Equals(x, y)) ==
                                        collection2.Count(y => this.elementComparer.Equals(x, y)));
        }

        public int GetHashCode(ICollection<T> collection)
        {
            if (collection == null)
            {
                return 0;
            }

            // Summing the element hashes makes the result independent of the order of the elements.
            return collection.Aggregate(0, (hashCode, element) => unchecked(hashCode + (element == null ? 0 : this.elementComparer.GetHashCode(element))));
        }
    }
}
