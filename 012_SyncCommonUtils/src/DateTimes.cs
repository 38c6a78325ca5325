/*
 * Gives the earliest possible DateTime value, with its Kind marked as UTC.
 */
using System;

namespace Sync.Common.Utils
{
    public static class DateTimes
    {
        public static DateTime MinValueUtc
        {
            get { return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc); }
        }
    }
}
