namespace Sync.Common.Utils.Counters
{
    /// <summary>
    ///     Counter which allows performance tracking of operations.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    public interface IOperationPerformanceCounter<T> : ICounter<T>
    {
        /// <summary>
        ///     Starts operation and returns the tracker which reports its values and its end.
        /// </summary>
        IPerformanceCounterTracker<T> StartOperation();
    }
}
