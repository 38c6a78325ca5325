/*
 * Wraps another aggregate counter and republishes its aggregate at most once per BatchTime,
 * measured by a stopwatch that starts on the first change notification. The first notification
 * only records the start time. Each later one, if at least BatchTime has passed since the recorded
 * time, takes a snapshot of the source aggregate, records the time and raises AggregateChanged. No
 * timer runs in between, so a refresh happens only when the source reports a change.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using System.Diagnostics;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    ///     AggregateCounter, which provides access to periodically updated aggregate.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    /// <remarks>
    ///     The period is measured in time between the updates. Calls to GetAggregate() return outdated information between the updates.
    /// </remarks>
    public class FixedBatchTimeAggregateCounter<T> : IAggregateCounter<T>
    {
        #region Fields

        /// <summary>
        ///     Wrapped counter providing real data.
        /// </summary>
        private readonly IAggregateCounter<T> source;

        /// <summary>
        ///     Last update timestamp.
        /// </summary>
        private TimeSpan? lastBatchUpdate;

        /// <summary>
        ///     Lazy stopwatch instance.
        /// </summary>
        private readonly Lazy<Stopwatch> stopwatch = new Lazy<Stopwatch>(Stopwatch.StartNew);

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
        ///     Initializes FixedBatchTimeAggregateCounter.
        /// </summary>
        /// <param name="batchTime">Time between the updates of the aggregate.</param>
        public FixedBatchTimeAggregateCounter(IAggregateCounter<T> source, TimeSpan batchTime)
        {
            Guard.NotNull(source, "source");
            // Zero is allowed and makes every notification after the first refresh the snapshot.
            Guard.Requires(batchTime >= TimeSpan.Zero, "batchTime", "should be >= TimeSpan.Zero");

            this.source = source;
            this.BatchTime = batchTime;

            this.source.AggregateChanged += this.SourceOnAggregateChanged;
        }

        #endregion Initialization

        #region Properties

        /// <summary>
        ///     Time between the updates of the aggregate.
        /// </summary>
        public TimeSpan BatchTime { get; private set; }

        #endregion Properties

        #region Public functions

        public IAggregate<T> GetAggregate()
        {
            return this.aggregate;
        }

        #endregion Public functions

        /// <summary>
        /// Handle aggregate updating.
        /// </summary>
        private void SourceOnAggregateChanged(object sender, EventArgs eventArgs)
        {
            bool shouldFire = false;
            lock (this.syncRoot)
            {
                // With BatchTime 5 s, the notification at 0 s only records the time, one at 3 s
                // does nothing, and one at 6 s takes a snapshot and restarts the period at 6 s.
                if (this.lastBatchUpdate == null)
                {
                    // Reading Value starts the stopwatch on first access, so this first elapsed
                    // reading is close to zero.
                    this.lastBatchUpdate = this.stopwatch.Value.Elapsed;
                }
                else if (this.stopwatch.Value.Elapsed - this.lastBatchUpdate >= this.BatchTime)
                {
                    this.aggregate = this.source.GetAggregate();
                    // The new reference time is read after the snapshot, so the next period is
                    // measured from the moment this update finished.
                    this.lastBatchUpdate = this.stopwatch.Value.Elapsed;
                    shouldFire = true;
                }
            }

            if (shouldFire)
            {
                // Raised outside the lock, so handlers don't run while syncRoot is held.
                this.RaiseEvent(this.AggregateChanged);
            }
        }
    }
}
