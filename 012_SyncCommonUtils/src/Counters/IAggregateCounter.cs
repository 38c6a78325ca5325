namespace Sync.Common.Utils.Counters
{
    using System;

    /// <summary>
    ///     Counter providing an aggregate of values.
    /// </summary>
    /// <typeparam name="T">Type of the counter value.</typeparam>
    public interface IAggregateCounter<T>
    {
        /// <summary>
        ///     Invoked each time the aggregate is updated.
        /// </summary>
        event EventHandler AggregateChanged;

        /// <summary>
        ///     Gets the current aggregate.
        /// </summary>
        IAggregate<T> GetAggregate();
    }
}
