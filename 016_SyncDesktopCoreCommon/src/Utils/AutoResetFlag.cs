/*
 * Flag that stays set only for a fixed span of time-service time after Set, then reads as cleared
 * without any call. It stores only the time of the last Set, so Set again restarts the span and
 * Clear drops it at once.
 */
using System;
using Sync.Desktop.Core.Common.Time;


namespace Sync.Desktop.Core.Common.Utils
{
    public class AutoResetFlag
    {
        private readonly TimeSpan autoResetTime;

        #region fields
        private readonly ITimeService timeService;
        /// <summary>
        /// Null means never set or cleared; IsSet then returns false.
        /// </summary>
        private TimeSpan? lastSetTime = null;
        #endregion fields

        #region constructors
        public AutoResetFlag(ITimeService timeService, TimeSpan autoResetTime)
        {
            this.timeService = timeService;
            this.autoResetTime = autoResetTime;
        }

        #endregion constructors

        #region methods

        public void Clear()
        {
            lastSetTime = null;
        }

        public bool IsSet()
        {
            // With autoResetTime 5 s and Set at 10 s, IsSet is true at 14.9 s and false from 15 s
            // onward.
            return lastSetTime.HasValue && timeService.GetCurrentTime() - lastSetTime < autoResetTime;
        }

        public void Set()
        {
            lastSetTime = timeService.GetCurrentTime();
        }
        #endregion methods
    }
}
