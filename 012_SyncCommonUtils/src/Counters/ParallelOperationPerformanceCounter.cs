/*
 * Measures operations that may overlap and scales each reported value by how many operations ran
 * alongside it. Every active tracker owns a history, and whenever an operation starts or ends, the
 * current time and the new active count are appended to every active history. When a tracker
 * reports a value, its history is closed at the current time, the value is scaled by
 * GetTotalValue, the history restarts from now, and the scaled result is published through Value.
 * All of this runs under a lock on the dictionary.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Counters.Adapters;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    /// Counter which allows performance tracking for parallel operations.
    /// </summary>
    /// <typeparam name="T">Counter value type.</typeparam>
    public class ParallelOperationPerformanceCounter<T> : OperationPerformanceCounter<T>
    {
        /// <summary>
        /// Parallel operations.
        /// </summary>
        private readonly Dictionary<IPerformanceCounterTracker<T>, ParallelOperationHistory<T>> activeOperations =
            new Dictionary<IPerformanceCounterTracker<T>, ParallelOperationHistory<T>>();

        /// <summary>
        /// Aggregate adapter.
        /// </summary>
        private readonly IAggregateAdapter<T> valueAdapter;

        /// <summary>
        /// Counter timer.
        /// </summary>
        private readonly Lazy<Stopwatch> timer = new Lazy<Stopwatch>(Stopwatch.StartNew);

        /// <summary>
        /// Initializes a new instance of the ParallelOperationPerformanceCounter class.
        /// </summary>
        /// <param name="valueAdapter">Helper adapter to resolve type dependent math.</param>
        public ParallelOperationPerformanceCounter(IAggregateAdapter<T> valueAdapter)
        {
            Guard.NotNull(valueAdapter, "valueAdapter");
            this.valueAdapter = valueAdapter;
        }

        /// <summary>
        /// Initializes a new instance of the ParallelOperationPerformanceCounter class with default adapter factory.
        /// </summary>
        public ParallelOperationPerformanceCounter()
            :
                this(AggregateAdapterFactory.GetDefaultAdapter<T>())
        {
        }

        /// <summary>
        /// Is called when operation is ended.
        /// </summary>
        /// <param name="counterTracker">The operation tracker.</param>
        protected override void OperationEnded(IPerformanceCounterTracker<T> counterTracker)
        {
            lock (this.activeOperations)
            {
                // Removing first means the count appended to the remaining histories no longer
                // includes the ended operation.
                this.activeOperations.Remove(counterTracker);
                this.AddCountChangeToHistory();
            }
        }

        /// <summary>
        /// Is called when operation performance values is set.
        /// </summary>
        /// <param name="counterTracker">The operation tracker.</param>
        /// <param name="value">Operation value.</param>
        protected override void OperationMetricValueSet(
            IPerformanceCounterTracker<T> counterTracker,
            T value)
        {
            lock (this.activeOperations)
            {
                // Throws KeyNotFoundException if the tracker has already been disposed, because
                // OperationEnded removed it.
                var operation = this.activeOperations[counterTracker];

                // The active count here includes this operation, so every count in a history is at
                // least one and the per-interval division never sees zero.
                operation.SetCount(this.timer.Value.Elapsed, this.activeOperations.Count);
                var timedValue = operation.GetTotalValue(value);

                // Restarting the history means the next value from the same tracker is scaled only
                // by the concurrency seen after this sample.
                operation.Reset(this.timer.Value.Elapsed, this.activeOperations.Count);

                // The setter raises ValueSet while the lock is still held.
                this.Value = timedValue;
            }
        }

        /// <summary>
        /// Is called when new operation tracker is started.
        /// </summary>
        /// <param name="counterTracker">The operation tracker.</param>
        protected override void OperationStarted(IPerformanceCounterTracker<T> counterTracker)
        {
            lock (this.activeOperations)
            {
                // Adding a tracker that is already present would throw ArgumentException; each
                // StartOperation creates a new tracker, so the keys differ.
                this.activeOperations.Add(counterTracker, new ParallelOperationHistory<T>(this.valueAdapter));
                this.AddCountChangeToHistory();
            }
        }

        /// <summary>
        /// Appends a new history event with new count.
        /// </summary>
        private void AddCountChangeToHistory()
        {
            var time = this.timer.Value.Elapsed;
            var count = this.activeOperations.Count;
            // Every active history, including one just added, receives the same time and count.
            this.activeOperations.ForEach(pair => pair.Value.SetCount(time, count));
        }
    }
}
