/*
 * Holds a single value and raises ValueSet with the new value each time the setter runs, which is
 * how history counters learn about new samples. The event fires on every assignment, including one
 * that stores the same value again.
 */
namespace Sync.Common.Utils.Counters
{
    using System;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    ///     Base class for counters containing current value.
    /// </summary>
    /// <typeparam name="T">Counter value.</typeparam>
    /// <remarks>
    ///     <see cref="Value" /> property returns the current counter value.
    /// </remarks>
    public class Counter<T> : ICounter<T>
    {
        private T value;

        /// <summary>
        ///     Gets or sets the counter value.
        /// </summary>
        public virtual T Value
        {
            get { return this.value; }

            set
            {
                this.value = value;
                this.RaiseEvent(this.ValueSet, new ValueSetEventArgs<T>(value));
            }
        }

        #region Events

        /// <summary>
        ///     Counter changed.
        /// </summary>
        public event EventHandler<ValueSetEventArgs<T>> ValueSet;

        #endregion Events
    }
}
