namespace Sync.Common.Utils.Counters
{
    using System;

    /// <summary>
    ///     Counter holding a current value and notifying each time the value is set.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    public interface ICounter<T>
    {
        /// <summary>
        ///     Gets the current value.
        /// </summary>
        T Value { get; }

        /// <summary>
        ///     Raised each time the value is set.
        /// </summary>
        event EventHandler<ValueSetEventArgs<T>> ValueSet;
    }
}
