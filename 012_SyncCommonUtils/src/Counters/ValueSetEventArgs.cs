/*
 * Carries the value just assigned to a counter to ValueSet subscribers; the value is fixed at
 * construction and has no public setter, so every handler sees the same sample.
 */
namespace Sync.Common.Utils.Counters
{
    using System;

    /// <summary>
    ///     Event arguments carrying the newly set counter value.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public class ValueSetEventArgs<T> : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the ValueSetEventArgs class.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public ValueSetEventArgs(T newValue)
        {
            this.NewValue = newValue;
        }

        /// <summary>
        ///     Gets the new value.
        /// </summary>
        public T NewValue { get; private set; }
    }
}
