/*
 * Immutable pairing of a value with the time it was recorded, used by the parallel operation
 * history as one step of its count timeline; in that use the time is a stopwatch reading, not a
 * clock time.
 */
namespace Sync.Common.Utils.Counters
{
    using System;

    /// <summary>
    /// Register to save value and timestamp.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public class TimedValue<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimedValue{T}"/> class.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="time">Time.</param>
        public TimedValue(T value, TimeSpan time)
        {
            this.Time = time;
            this.Value = value;
        }

        /// <summary>
        /// Gets time.
        /// </summary>
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// Gets value.
        /// </summary>
        public T Value { get; private set; }
    }
}
