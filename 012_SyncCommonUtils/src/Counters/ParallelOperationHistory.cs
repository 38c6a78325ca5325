/*
 * Records, for one operation, how many operations were running at each moment, and uses that
 * record to scale the operation's measured value. SetCount and Reset append entries in time order;
 * GetTotalValue walks consecutive pairs, treating each count as constant until the next entry. The
 * list has no lock of its own, so callers serialize access to it.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using System.Collections.Generic;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Counters.Adapters;

    /// <summary>
    /// Provides history performance profiling for parallel operations using delta-based aggregation.
    /// </summary>
    /// <typeparam name="T">Counter value type.</typeparam>
    internal class ParallelOperationHistory<T>
    {
        /// <summary>
        /// Container of data, which have impact on calculated performance.
        /// </summary>
        private readonly List<TimedValue<int>> history = new List<TimedValue<int>>();

        /// <summary>
        /// Aggregate adapter.
        /// </summary>
        private readonly IAggregateAdapter<T> valueAdapter;

        /// <summary>
        /// Initializes a new instance of the ParallelOperationHistory class.
        /// </summary>
        /// <param name="valueAdapter">Helper adapter to resolve type dependent math.</param>
        public ParallelOperationHistory(IAggregateAdapter<T> valueAdapter)
        {
            Guard.NotNull(valueAdapter, "valueAdapter");
            this.valueAdapter = valueAdapter;
        }

        /// <summary>
        /// Empties history.
        /// </summary>
        public void Clear()
        {
            this.history.Clear();
        }

        /// <summary>
        /// Gets the effective total performance for history.
        /// </summary>
        public T GetTotalValue(T singleOperationValue)
        {
            double totalTime = 0.0;
            double weightSum = 0.0;
            for (var index = 0; index < this.history.Count - 1; index++)
            {
                // Each interval runs from one entry to the next and uses the count of its starting
                // entry; the last entry only closes the final interval.
                var timeDelta = this.history[index + 1].Time - this.history[index].Time;
                var operationCount = this.history[index].Value;

                totalTime += timeDelta.TotalMilliseconds;
                weightSum += timeDelta.TotalMilliseconds / operationCount;
            }

            // The weight is the total time divided by the sum of each interval's time over its
            // count. For entries (0 ms, 1), (100 ms, 2), (300 ms, 2) that is 300 / (100/1 + 200/2)
            // = 1.5, so a 300 ms value becomes 450 ms. With fewer than two entries, or zero total
            // time, the weight falls back to 1.
            double weight = weightSum < double.Epsilon ? 1.0 : totalTime / weightSum;
            return this.valueAdapter.Multiply(singleOperationValue, weight);
        }

        /// <summary>
        /// Clears the history and adds current operation count to it.
        /// </summary>
        /// <param name="time">Current timestamp.</param>
        /// <param name="operationCount">Total count of operations.</param>
        public void Reset(TimeSpan time, int operationCount)
        {
            this.Clear();
            this.SetCount(time, operationCount);
        }

        /// <summary>
        /// Adds current operation count to history.
        /// </summary>
        /// <param name="time">Current timestamp.</param>
        /// <param name="operationCount">Total count of operations.</param>
        public void SetCount(TimeSpan time, int operationCount)
        {
            // Times are expected to be non-decreasing; the only caller passes readings from a
            // single running stopwatch.
            this.history.Add(new TimedValue<int>(operationCount, time));
        }
    }
}
