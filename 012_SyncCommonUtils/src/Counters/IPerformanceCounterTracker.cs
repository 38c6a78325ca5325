namespace Sync.Common.Utils.Counters
{
    using System;

    /// <summary>
    ///     Tracks one operation of a performance counter; disposing it ends the operation.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    public interface IPerformanceCounterTracker<T> : IDisposable
    {
        /// <summary>
        ///     Sets the measured value of the operation.
        /// </summary>
        void SetValue(T value);
    }
}
