/*
 * Supplies int arithmetic for aggregates, where division and multiplication go through double and
 * the result is cast back to int. The cast drops the fraction toward zero, so averages and scaled
 * values are truncated rather than rounded.
 */
namespace Sync.Common.Utils.Counters.Adapters
{
    /// <summary>
    ///     Aggregate adapter for types convertible to int and vice versa.
    /// </summary>
    public class IntAggregateAdapter : IAggregateAdapter<int>
    {
        /// <summary>
        ///     Adds two numbers.
        /// </summary>
        /// <param name="x">One number.</param>
        /// <param name="y">Another number.</param>
        /// <returns>The sum.</returns>
        public int Sum(int x, int y)
        {
            return x + y;
        }

        /// <summary>
        ///     Divides two numbers.
        /// </summary>
        /// <param name="x">One number.</param>
        /// <param name="value">Value to divide by.</param>
        /// <returns>The division result type.</returns>
        public int Divide(int x, double value)
        {
            // For a sum of 7 over a count of 2, 7 / 2.0 is 3.5 and the cast gives 3; a sum of -7
            // gives -3.
            return (int)(x / value);
        }

        /// <summary>
        ///     Multiplies two numbers.
        /// </summary>
        /// <param name="x">One number.</param>
        /// <param name="value">Another one.</param>
        /// <returns>The multiplication result type.</returns>
        public int Multiply(int x, double value)
        {
            return (int)(x * value);
        }
    }
}
