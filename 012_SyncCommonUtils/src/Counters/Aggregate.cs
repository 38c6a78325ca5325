/*
 * Holds a summary of a sequence of values (count, sum, min, max and average) and can build one in
 * a single pass over the sequence. Arithmetic on T goes through an IAggregateAdapter, while
 * ordering uses the default comparer of T, so T must be both adaptable and comparable. The
 * parameterless constructor leaves every property at its default, which is the empty aggregate
 * that the batch counters hand out before their first update.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using System.Collections.Generic;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Counters.Adapters;

    /// <summary>
    ///     An aggregation of numeric values.
    /// </summary>
    public class Aggregate<T> : IAggregate<T>
    {
        /// <summary>
        ///     Initializes a new instance of the Aggregate class with default aggregate adapter processor.
        /// </summary>
        /// <param name="average">Average value.</param>
        /// <param name="min">Minimal value.</param>
        /// <param name="max">Maximal value.</param>
        /// <param name="count">Data element count.</param>
        /// <param name="sum">Total sum.</param>
        public Aggregate(T average, T sum, T min, T max, long count)
            : this(average, sum, min, max, count, AggregateAdapterFactory.GetDefaultAdapter<T>())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the Aggregate class.
        /// </summary>
        /// <param name="average">Average value.</param>
        /// <param name="min">Minimal value.</param>
        /// <param name="max">Maximal value.</param>
        /// <param name="count">Data element count.</param>
        /// <param name="sum">Total sum.</param>
        /// <param name="aggregateAdapter">Aggregate adapter processor.</param>
        public Aggregate(T average, T sum, T min, T max, long count, IAggregateAdapter<T> aggregateAdapter)
        {
            // A negative count is rejected; zero is allowed and means an empty aggregate.
            Guard.Requires(count >= 0, "count");
            Guard.NotNull(aggregateAdapter, "aggregateAdapter");

            this.Average = average;
            this.Sum = sum;
            this.Min = min;
            this.Max = max;
            this.Count = count;
        }

        /// <summary>
        ///     Initializes a new instance of the Aggregate class.
        /// </summary>
        public Aggregate()
        {
        }

        /// <summary>
        ///     Gets the average value.
        /// </summary>
        public T Average { get; private set; }

        /// <summary>
        ///     Gets the data element count.
        /// </summary>
        public long Count { get; private set; }

        /// <summary>
        ///     Gets the maximum value.
        /// </summary>
        public T Max { get; private set; }

        /// <summary>
        ///     Gets the minimum value.
        /// </summary>
        public T Min { get; private set; }

        /// <summary>
        ///     Gets the sum of the values.
        /// </summary>
        public T Sum { get; private set; }

        /// <summary>
        ///     Computes and returns a new Aggregate instance from the given enumerable.
        /// </summary>
        public static Aggregate<T> Compute(IEnumerable<T> enumerable, IAggregateAdapter<T> aggregateAdapter)
        {
            Guard.NotNull(enumerable, "enumerable");
            Guard.NotNull(aggregateAdapter, "aggregateAdapter");

            // Starting from the parameterless instance means Sum begins at default(T), for example
            // 0 or TimeSpan.Zero, so the adapter accumulates from zero.
            Aggregate<T> aggregate = new Aggregate<T>();

            var isFirst = true;
            // Enumerates the input exactly once. For the int values 5, 2, 9 this gives Count 3,
            // Sum 16, Min 2 and Max 9, and after the loop Average 5, because the int adapter
            // truncates 16 / 3.
            foreach (T value in enumerable)
            {
                aggregate.Count++;
                aggregate.Sum = aggregateAdapter.Sum(aggregate.Sum, value);

                // The first value seeds both Min and Max so they are never compared against
                // default(T); otherwise a sequence of only negative numbers would report a maximum
                // of zero.
                if (isFirst)
                {
                    aggregate.Max = value;
                    aggregate.Min = value;
                    isFirst = false;
                }
                else
                {
                    // Comparer<T>.Default throws when T implements neither IComparable<T> nor
                    // IComparable, and that can only happen from the second element on.
                    if (Comparer<T>.Default.Compare(value, aggregate.Max) > 0)
                    {
                        aggregate.Max = value;
                    }

                    if (Comparer<T>.Default.Compare(value, aggregate.Min) < 0)
                    {
                        aggregate.Min = value;
                    }
                }
            }

            // For an empty sequence the division is skipped, so no divide-by-zero occurs and
            // Average stays default(T).
            if (aggregate.Count > 0)
            {
                aggregate.Average = aggregateAdapter.Divide(aggregate.Sum, aggregate.Count);
            }

            return aggregate;
        }
    }
}
