/*
 * Wraps another aggregate counter and republishes its aggregate only on every BatchSize-th change
 * notification, so readers see a snapshot refreshed at a fixed event rate. The source's
 * AggregateChanged drives everything: each notification bumps a counter under a lock, and when the
 * counter reaches BatchSize the source aggregate is fetched, the counter resets and
 * AggregateChanged is raised. Until the first batch completes, GetAggregate returns an empty
 * aggregate.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    ///     AggregateCounter, which provides access to periodically updated aggregate.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    /// <remarks>
    ///     The period is measured in number of events between the updates. Calls to GetAggregate() return outdated information between the updates.
    /// </remarks>
    public class FixedBatchSizeAggregateCounter<T> : IAggregateCounter<T>
    {
        #region Fields

        /// <summary>
        ///     Wrapped counter providing real data.
        /// </summary>
        private readonly IAggregateCounter<T> source;

        /// <summary>
        ///     Counter of the events.
        /// </summary>
        private int changeCount;

        /// <summary>
        ///     The aggregate used to provide data through GetAggregate.
        /// </summary>
        private IAggregate<T> aggregate = new Aggregate<T>();

        /// <summary>
        ///     Object used for synchronization.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion Fields

        #region Events

        /// <summary>
        ///     Invoked each time the aggregate is actually updated.
        /// </summary>
        public event EventHandler AggregateChanged;

        #endregion Events

        #region Initialization

        /// <summary>
        ///     Initializes FixedBatchSizeAggregateCounter.
        /// </summary>
        /// <param name="batchSize">Minimum  number of events between the updates of the aggregate.</param>
        public FixedBatchSizeAggregateCounter(IAggregateCounter<T> source, int batchSize)
        {
            Guard.NotNull(source, "source");
            Guard.Requires(batchSize > 0, "batchSize");

            this.source = source;
            this.BatchSize = batchSize;

            // Counting starts from construction, so changes the source made earlier don't count
            // toward the first batch.
            this.source.AggregateChanged += this.SourceOnAggregateChanged;
        }

        #endregion Initialization

        #region Properties

        /// <summary>
        ///     Minimum number of events between the updates of the aggregate.
        /// </summary>
        public int BatchSize { get; private set; }

        #endregion Properties

        #region Public functions

        public IAggregate<T> GetAggregate()
        {
            // Returns the stored reference without locking; reference assignment is atomic, so a
            // reader gets either the old snapshot or the new one.
            return this.aggregate;
        }

        #endregion Public functions

        #region Event handling

        private void SourceOnAggregateChanged(object sender, EventArgs eventArgs)
        {
            bool shouldFire = false;
            lock (this.syncRoot)
            {
                this.changeCount++;

                // With BatchSize 3, notifications 1 and 2 only increment; notification 3 takes a
                // snapshot and resets the counter to 0, so the fourth starts a new batch.
                if (this.changeCount == this.BatchSize)
                {
                    this.aggregate = this.source.GetAggregate();
                    this.changeCount = 0;
                    shouldFire = true;
                }
            }

            // The event is raised after the lock is released, so handlers don't run while syncRoot
            // is held.
            if (shouldFire)
            {
                this.RaiseEvent(this.AggregateChanged);
            }
        }

        #endregion Event handling
    }
}
