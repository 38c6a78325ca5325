/*
 * Adds level-named shortcuts for logging an exception with an NLog logger, and throttled logging
 * that writes a message at most once per period. Throttling keys on the logger name and the
 * message format string, not the formatted text, so calls with different arguments share one
 * timer. The last-write times live in a static concurrent dictionary shared by all loggers for the
 * life of the process, and this code never removes an entry.
 */
using System;
using System.Collections.Concurrent;
using NLog;

namespace Sync.Common.Utils.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Time of the last written entry of each logger and message format.
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> LastLogTimes = new ConcurrentDictionary<string, DateTime>();

        public static void TraceException(this ILogger logger, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Trace, exception, message, args);
        }

        public static void DebugException(this ILogger logger, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Debug, exception, message, args);
        }

        public static void InfoException(this ILogger logger, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Info, exception, message, args);
        }

        public static void WarnException(this ILogger logger, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Warn, exception, message, args);
        }

        public static void ErrorException(this ILogger logger, Exception exception, string message, params object[] args)
        {
            logger.Log(LogLevel.Error, exception, message, args);
        }

        public static void LogException(this ILogger logger, LogLevel level, Exception exception, string message, params object[] args)
        {
            logger.Log(level, exception, message, args);
        }

        /// <summary>
        /// Writes the message unless the same logger wrote the same message format less than <paramref name="period"/> ago.
        /// </summary>
        public static void LogOnceEvery(this ILogger logger, TimeSpan period, LogLevel level, string message, params object[] args)
        {
            if (IsDue(logger, period, message))
                logger.Log(level, message, args);
        }

        /// <summary>
        /// Writes the exception unless the same logger wrote the same message format less than <paramref name="period"/> ago.
        /// </summary>
        public static void LogExceptionOnceEvery(this ILogger logger, TimeSpan period, LogLevel level, Exception exception, string message, params object[] args)
        {
            if (IsDue(logger, period, message))
                logger.Log(level, exception, message, args);
        }

        private static bool IsDue(ILogger logger, TimeSpan period, string message)
        {
            // Example: logger "Sync" and format "Retry {0}" give the key "Sync|Retry {0}".
            var key = logger.Name + "|" + message;
            var now = DateTime.UtcNow;
            var due = true;
            // The first call for a key adds it with the current time and leaves due true; later
            // calls run the update, which keeps the old time when not due, so the period counts
            // from the last written entry. Example: with a one-minute period and a write at
            // 10:00:00, a call at 10:00:40 is skipped and one at 10:01:00 writes and stores
            // 10:01:00.
            LastLogTimes.AddOrUpdate(key, now, (k, last) =>
            {
                due = now - last >= period;
                return due ? now : last;
            });
            return due;
        }
    }
}
