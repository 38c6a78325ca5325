/*
 * Supplies TimeSpan arithmetic for aggregates by converting to total milliseconds as a double for
 * division and multiplication, then building a new TimeSpan from the result. On .NET Framework,
 * TimeSpan.FromMilliseconds rounds to the nearest whole millisecond, so sub-millisecond parts are
 * lost.
 */
namespace Sync.Common.Utils.Counters.Adapters
{
    using System;

    /// <summary>
    ///     Aggregate adapter for types convertible to TimeSpan and vice versa.
    /// </summary>
    public class TimeSpanAggregateAdapter : IAggregateAdapter<TimeSpan>
    {
        /// <summary>
        ///     Adds two TimeSpan values.
        /// </summary>
        /// <param name="x">One TimeSpan.</param>
        /// <param name="y">Another TimeSpan.</param>
        /// <returns>The sum.</returns>
        public TimeSpan Sum(TimeSpan x, TimeSpan y)
        {
            return x.Add(y);
        }

        /// <summary>
        ///     Divides TimeSpan value by number.
        /// </summary>
        /// <param name="x">TimeSpan to divide.</param>
        /// <param name="value">Valie to divide by.</param>
        /// <returns>The division result type.</returns>
        public TimeSpan Divide(TimeSpan x, double value)
        {
            // For 10 ms divided by 3, 3.333 ms becomes 3 ms. A result beyond the TimeSpan range,
            // such as after dividing by zero, makes FromMilliseconds throw.
            return TimeSpan.FromMilliseconds(x.TotalMilliseconds / value);
        }

        /// <summary>
        ///     Multiplies a TimeSpan value by number.
        /// </summary>
        /// <param name="x">One TimeSpan.</param>
        /// <param name="value">Value to multyply with.</param>
        /// <returns>The multiplication result type.</returns>
        public TimeSpan Multiply(TimeSpan x, double value)
        {
            return TimeSpan.FromMilliseconds(x.TotalMilliseconds * value);
        }
    }
}
