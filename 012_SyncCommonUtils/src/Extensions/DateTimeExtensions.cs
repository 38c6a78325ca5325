using System;

namespace Sync.Common.Utils.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Drops the fraction of a second.
        /// </summary>
        public static DateTime RoundToSeconds(this DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local time is converted to UTC first.
        /// </summary>
        public static long DateTimeToUnixTimeStamp(this DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The UTC time of the given seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp);
        }
    }
}
