/*
 * Base class for counters that measure operations through trackers. StartOperation creates a
 * tracker bound to this counter and reports it to OperationStarted before returning it. The
 * tracker forwards SetValue to OperationMetricValueSet and Dispose to OperationEnded, so a derived
 * class sees every operation's start, samples and end, keyed by the tracker instance. A derived
 * class publishes results by assigning Value, which raises ValueSet.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    ///     Counter which allows performance tracking.
    /// </summary>
    /// <typeparam name="T">Counter value type.</typeparam>
    /// <remarks>
    ///     The format of the measured value in the counter should provide linear speed calculation.
    ///     Things like TimeSpans or numbers are preferred while composite values like categorized counts,
    ///     values with error distribution chart average and standard deviation are not ready to consume in this counter.
    /// </remarks>
    public abstract class OperationPerformanceCounter<T> : IOperationPerformanceCounter<T>
    {
        private T value;

        /// <summary>
        ///     Gets the current value.
        /// </summary>
        public virtual T Value
        {
            get { return this.value; }
            // Only derived classes can assign; each assignment notifies ValueSet subscribers with
            // the new value, even if it equals the old one.
            protected set
            {
                this.value = value;
                this.RaiseEvent(this.ValueSet, new ValueSetEventArgs<T>(value));
            }
        }

        #region Events

        /// <summary> Counter changed. </summary>
        public event EventHandler<ValueSetEventArgs<T>> ValueSet;

        #endregion Events

        /// <summary>
        ///     Starts operation and returns tracker object,
        ///     which should allow to track the ending of the operation.
        /// </summary>
        /// <returns>The operation tracker.</returns>
        public IPerformanceCounterTracker<T> StartOperation()
        {
            // Wrapping the returned tracker in a using block makes Dispose report the end of the
            // operation even when the work throws.
            var tracker = new PerformanceCounterTracker(this);
            // OperationStarted runs before the caller gets the tracker, so the derived class has
            // registered it before any SetValue or Dispose on it can arrive.
            this.OperationStarted(tracker);
            return tracker;
        }

        /// <summary>
        ///     Is called when new operation tracker is started.
        /// </summary>
        /// <param name="counterTracker">The operation tracker.</param>
        protected abstract void OperationStarted(IPerformanceCounterTracker<T> counterTracker);

        /// <summary>
        ///     Is called when operation performance values is set.
        /// </summary>
        /// <param name="counterTracker">The operation tracker.</param>
        /// <param name="value">Operation value.</param>
        protected abstract void OperationMetricValueSet(
            IPerformanceCounterTracker<T> counterTracker,
            T value);

        /// <summary>
        ///     Is called when operation is ended.
        /// </summary>
        /// <param name="counterTracker">The operation tracker.</param>
        protected abstract void OperationEnded(IPerformanceCounterTracker<T> counterTracker);

        /// <summary>
        ///     Handles and tracks operation performance counter.
        /// </summary>
        private class PerformanceCounterTracker : IPerformanceCounterTracker<T>
        {
            /// <summary>
            ///     Enclosing tracker.
            /// </summary>
            private readonly OperationPerformanceCounter<T> owner;

            /// <summary>
            ///     Initializes a new instance of the PerformanceCounterTracker class.
            /// </summary>
            /// <param name="owner">The enclosing performance tracker.</param>
            public PerformanceCounterTracker(OperationPerformanceCounter<T> owner)
            {
                this.owner = owner;
            }

            /// <summary>
            ///     Disposes this counter.
            /// </summary>
            public void Dispose()
            {
                // Every Dispose call is forwarded and the tracker keeps no disposed flag, so a
                // repeated Dispose reaches OperationEnded again.
                this.owner.OperationEnded(this);
            }

            /// <summary>
            ///     Sets counter performance value.
            /// </summary>
            /// <param name="value">Value.</param>
            public void SetValue(T value)
            {
                // Passes the tracker itself so the derived class can find the state it stored for
                // this operation in OperationStarted.
                this.owner.OperationMetricValueSet(this, value);
            }
        }
    }
}
