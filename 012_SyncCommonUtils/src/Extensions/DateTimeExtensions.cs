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
        /// Seconds since 1970-01-01 UTC; a local time is converted to UTC first, an unspecified one is taken as UTC.
        /// </summary>
        public static long DateTimeToUnixTimeStamp(this DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (long)(utc - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The UTC time of the given seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp);
        }
        /// <summary>
        /// Like <see cref="DateTimeToUnixTimeStamp"/>; no time gives 0 (the value of an unset number).
        /// </summary>
        public static long DateTimeToUnixTimeStampNullable(this DateTime? dateTime)
        {
            return dateTime.HasValue ? dateTime.Value.DateTimeToUnixTimeStamp() : 0;
        }

        /// <summary>
        /// Like <see cref="UnixTimeStampToDateTime"/>; 0 (the value of an unset number) gives no time.
        /// </summary>
        public static DateTime? UnixTimeStampToDateTimeNullable(this long unixTimeStamp)
        {
            return unixTimeStamp == 0 ? (DateTime?)null : unixTimeStamp.UnixTimeStampToDateTime();
        }
    }
}
