/*
 * Keeps the recent values published by a counter and computes an aggregate over them on demand.
 * Each ValueSet notification enqueues the value into a CircularQueue created with historySize and
 * discards the cached aggregate. The next GetAggregate recomputes it, optionally passing the
 * history through a filter first, and caches the result until another value arrives. The values
 * queue doubles as the lock that keeps enqueuing and recomputing from overlapping.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using System.Collections.Generic;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Counters.Adapters;
    using Sync.Common.Utils.Extensions;
    using Sync.Common.Utils.Collections;
    using Sync.Common.Utils.Collections.Filters;

    /// <summary>
    ///     AggregateCounter, which provides history aggregation.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    public class HistoryAggregateCounter<T> : IAggregateCounter<T>
    {
        #region Fields

        /// <summary>
        ///     Aggregate adapter.
        /// </summary>
        private readonly IAggregateAdapter<T> aggregateAdapter;

        /// <summary>
        ///     Operation performance aggregation filter.
        /// </summary>
        private readonly ICollectionFilter<T> aggregationFilter;

        /// <summary>
        ///     Base counter.
        /// </summary>
        private readonly ICounter<T> counter;

        /// <summary>
        ///     Queue to save history items.
        /// </summary>
        private readonly CircularQueue<T> values;

        #endregion Fields

        #region Initialization

        /// <summary>
        ///     Initializes a new instance of the <see cref="HistoryAggregateCounter{T}" /> class.
        /// </summary>
        /// <param name="counter">Base counter.</param>
        /// <param name="historySize">History size.</param>
        /// <exception cref="ArgumentNullException">Counter is <see langword="null" />.</exception>
        public HistoryAggregateCounter(ICounter<T> counter, int historySize)
            : this(counter, historySize, aggregationFilter: null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="HistoryAggregateCounter{T}" /> class.
        /// </summary>
        /// <param name="counter">Counter.</param>
        /// <param name="aggregationFilter">Aggregation filter.</param>
        /// <param name="historySize">History size.</param>
        /// <exception cref="ArgumentNullException">Counter is <see langword="null" />.</exception>
        public HistoryAggregateCounter(ICounter<T> counter, int historySize, ICollectionFilter<T> aggregationFilter)
            : this(counter, historySize, aggregationFilter, AggregateAdapterFactory.GetDefaultAdapter<T>())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="HistoryAggregateCounter{T}" /> class.
        /// </summary>
        /// <param name="counter">Base counter.</param>
        /// <param name="aggregationFilter">Aggregation filter.</param>
        /// <param name="historySize">History size.</param>
        /// <param name="aggregateAdapter">Aggregate adapter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="counter" /> is <see langword="null" />..</exception>
        public HistoryAggregateCounter(ICounter<T> counter, int historySize, ICollectionFilter<T> aggregationFilter, IAggregateAdapter<T> aggregateAdapter)
        {
            Guard.NotNull(counter, "counter");
            // History size must be positive; the filter may be null, in which case all stored
            // values are aggregated.
            Guard.Requires(historySize > 0, "historySize");
            Guard.NotNull(aggregateAdapter, "aggregateAdapter");

            this.counter = counter;
            this.aggregationFilter = aggregationFilter;
            this.aggregateAdapter = aggregateAdapter;

            this.values = new CircularQueue<T>(historySize);

            // From this point on, every assignment to the counter's value reaches
            // MetricOnValueSet.
            this.counter.ValueSet += this.MetricOnValueSet;
        }

        #endregion Initialization

        #region Events

        /// <summary>
        ///     Invoked each time the aggregate is actually updated.
        /// </summary>
        public event EventHandler AggregateChanged;

        #endregion Events

        #region Fields

        /// <summary>
        ///     Cached current aggregate data.
        /// </summary>
        private volatile Aggregate<T> currentAggregate;

        #endregion Fields

        #region Methods

        public virtual IAggregate<T> GetAggregate()
        {
            // Locking on the queue keeps the enumeration inside Compute from running while
            // MetricOnValueSet enqueues, and makes the null check and the cache store a single
            // step.
            lock (this.values)
            {
                if (this.currentAggregate == null)
                {
                    // Recomputes only after a new value has cleared the cache, so repeated reads
                    // with no new values return the same instance. With no values yet, the result
                    // is an aggregate with Count 0.
                    this.currentAggregate = Aggregate<T>.Compute(this.GetFilteredValues(), this.aggregateAdapter);
                }

                return this.currentAggregate;
            }
        }

        private IEnumerable<T> GetFilteredValues()
        {
            // The filter receives the queue itself rather than a copy, and since this is called
            // under the lock, its enumeration inside Compute also runs under the lock.
            return this.aggregationFilter == null ? this.values : this.aggregationFilter.Filter(this.values);
        }

        private void MetricOnValueSet(object sender, ValueSetEventArgs<T> valueSetEventArgs)
        {
            lock (this.values)
            {
                this.values.Enqueue(valueSetEventArgs.NewValue);
                // Clearing the cache rather than recomputing here keeps each new value cheap and
                // defers the aggregation to the next reader.
                this.currentAggregate = null;
            }

            // Raised on every value and outside the lock, so wrapping counters such as the
            // batch-size one count each sample as one change.
            this.RaiseEvent(this.AggregateChanged, EventArgs.Empty);
        }

        #endregion Methods
    }
}
