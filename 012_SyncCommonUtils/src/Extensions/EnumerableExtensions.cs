using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Utils.Collections;

namespace Sync.Common.Utils.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// Evaluates the sequence at once, so that it can be enumerated while its source changes.
        /// </summary>
        public static IList<T> Materialize<T>(this IEnumerable<T> source)
        {
            return source.ToList();
        }

        /// <summary>
        /// A sequence of the one item.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            return new[] { item };
        }

        /// <summary>
        /// A copy of the sequence, taken at once.
        /// </summary>
        public static T[] Copy<T>(this IEnumerable<T> source)
        {
            return source.ToArray();
        }

        public static IEnumerable<T> Append<T>(this IEnumerable<T> source, params T[] items)
        {
            return source.Concat(items);
        }

        /// <summary>
        /// Returns the items up to and including the first one that matches the predicate.
        /// </summary>
        public static IEnumerable<T> TakeUntilInclusive<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source)
            {
                yield return item;
                if (predicate(item))
                    yield break;
            }
        }

        /// <summary>
        /// Skips the items up to and including the first one that matches the predicate and returns the rest.
        /// </summary>
        public static IEnumerable<T> SkipUntilInclusive<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var found = false;
            foreach (var item in source)
            {
                if (found)
                    yield return item;
                else
                    found = predicate(item);
            }
        }

        public static IEnumerable<IEnumerable<T>> SplitToBatches<T>(this IEnumerable<T> source, int batchSize)
        {
            var batch = new List<T>(batchSize);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch;
                    batch = new List<T>(batchSize);
                }
            }

            if (batch.Count > 0)
                yield return batch;
        }

        /// <summary>
        /// Tells whether both sequences hold the same elements, each as many times, in any order.
        /// </summary>
        public static bool ContainsSameElementsAs<T>(this IEnumerable<T> source, IEnumerable<T> other)
        {
            return CollectionEqualityComparer<T>.Default.Equals(source.ToList(), other.ToList());
        }
    }
}
