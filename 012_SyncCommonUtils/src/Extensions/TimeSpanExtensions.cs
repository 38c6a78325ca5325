/*
 * Scales and rounds time spans by working on their tick counts; casting to long drops any fraction
 * of a tick.
 */
using System;

namespace Sync.Common.Utils.Extensions
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan MultiplyBy(this TimeSpan timeSpan, double factor)
        {
            return TimeSpan.FromTicks((long)(timeSpan.Ticks * factor));
        }

        public static TimeSpan DivideBy(this TimeSpan timeSpan, double divisor)
        {
            return TimeSpan.FromTicks((long)(timeSpan.Ticks / divisor));
        }

        /// <summary>
        /// Rounds the time span to the nearest multiple of <paramref name="roundBy"/>.
        /// </summary>
        public static TimeSpan RoundBy(this TimeSpan timeSpan, TimeSpan roundBy)
        {
            // Math.Round rounds halves to even: 12.5 minutes by 5 minutes gives 2.5, then 2, so 10
            // minutes.
            return TimeSpan.FromTicks((long)Math.Round((double)timeSpan.Ticks / roundBy.Ticks) * roundBy.Ticks);
        }
    }
}
