/*
 * Supplies plain double arithmetic for aggregates: addition, division and multiplication map
 * straight onto the operators. Division follows IEEE rules, so dividing by zero gives infinity or
 * NaN rather than throwing; Aggregate only divides when its count is positive.
 */
namespace Sync.Common.Utils.Counters.Adapters
{
    /// <summary>
    ///     Aggregate adapter for types convertible to double and vice versa.
    /// </summary>
    public class DoubleAggregateAdapter : IAggregateAdapter<double>
    {
        /// <summary>
        ///     Adds two numbers.
        /// </summary>
        /// <param name="x">One number.</param>
        /// <param name="y">Another number.</param>
        /// <returns>The sum.</returns>
        public double Sum(double x, double y)
        {
            return x + y;
        }

        /// <summary>
        ///     Divides two numbers.
        /// </summary>
        /// <param name="x">One number.</param>
        /// <param name="value">Value to divide by.</param>
        /// <returns>The division result type.</returns>
        public double Divide(double x, double value)
        {
            // For example, a sum of 10 over a count of 4 gives 2.5, with no rounding.
            return x / value;
        }

        /// <summary>
        ///     Multiplies two numbers.
        /// </summary>
        /// <param name="x">One number.</param>
        /// <param name="value">Another one.</param>
        /// <returns>The multiplication result type.</returns>
        public double Multiply(double x, double value)
        {
            return x * value;
        }
    }
}
