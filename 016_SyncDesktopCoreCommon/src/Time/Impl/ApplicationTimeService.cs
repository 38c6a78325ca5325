/*
 * Time service that reports application time as milliseconds accumulated from
 * Environment.TickCount deltas rather than the wall clock, so system clock changes do not affect
 * it. DoStart records the starting tick; each GetCurrentTime call adds the delta since the
 * previous call under syncRoot and returns the running total. It logs a wrap or backward jump of
 * the tick counter, and otherwise logs application and system time about every 15 minutes.
 */
using System;
using Sync.Desktop.Core.Common.Services.Impl;
using NLog;


namespace Sync.Desktop.Core.Common.Time.Impl
{
    public class ApplicationTimeService : Service, ITimeService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly object syncRoot = new object();
        /// <summary>
        /// Starts far below any total so the first reading always logs.
        /// </summary>
        private long lastTimeLogMiliseconds = int.MinValue;

        /// <summary>
        /// Starts at 1, so the first reading after Start is just over 1 ms.
        /// </summary>
        private long milisecondsEllapsed = 1;
        private long previousTickCount;

        #region ITimeService implementation

        public TimeSpan GetCurrentTime()
        {
            string mssg = null;
            bool logTime = false;
            long elapsedNow;

            lock (syncRoot)
            {
                long currentTickCount = Environment.TickCount;
                long timeElapsed = currentTickCount - previousTickCount;

                // TickCount is an int that wraps from int.MaxValue to int.MinValue after about
                // 24.9 days; a jump from 2,147,483,000 to -2,147,483,000 gives a negative delta,
                // which is counted as 1000 ms instead.
                if (timeElapsed < 0)
                {
                    mssg = $"Time jumped from {previousTickCount} to {currentTickCount}";
                    timeElapsed = 1000;
                }

                milisecondsEllapsed += timeElapsed;
                previousTickCount = currentTickCount;
                elapsedNow = milisecondsEllapsed;

                // 15*60*1000 is 900,000 ms; the periodic line is skipped on a call that already
                // logs a jump.
                if (mssg == null && elapsedNow - lastTimeLogMiliseconds > 15*60*1000)
                {
                    logTime = true;
                    lastTimeLogMiliseconds = elapsedNow;
                }
            }

            // Logging happens outside the lock so slow log writes do not block other callers of
            // GetCurrentTime.
            if (mssg != null)
            {
                Logger.Info(mssg);
            }
            else if (logTime)
            {
                Logger.Info("Application time: {0} , System time: {1} ",
                    TimeSpan.FromMilliseconds(elapsedNow), DateTime.Now);
            }

            return TimeSpan.FromMilliseconds(elapsedNow);
        }

        #endregion

        #region methods

        protected override void DoStart()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Using Environment.TickCount for application time. Current value: {0}",
                    Environment.TickCount);
            }

            // Sets the baseline so the first reading after Start counts only time since Start.
            previousTickCount = Environment.TickCount;
        }

        #endregion
    }
}
