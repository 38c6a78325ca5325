/*
 * Immutable record of an activity's start: its type, start time and retry delay. The start time
 * must be strictly positive, while a retry delay of zero is accepted, as is any larger one.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Items.Activities
{
    public class ItemActivityStartInfo
    {
        #region Public Constructors

        public ItemActivityStartInfo(ItemActivityType activityType, TimeSpan startTime, TimeSpan retryDelay)
        {
            Guard.Requires(startTime > TimeSpan.Zero, "startTime", "startTime > TimeSpan.Zero");
            Guard.Requires(retryDelay >= TimeSpan.Zero, "retryDelay", "retryDelay >= TimeSpan.Zero");

            ActivityType = activityType;
            StartTime = startTime;
            RetryDelay = retryDelay;
        }

        #endregion

        #region Public Properties

        public ItemActivityType ActivityType { get; private set; }

        public TimeSpan StartTime { get; private set; }

        public TimeSpan RetryDelay { get; private set; }

        #endregion
    }
}
