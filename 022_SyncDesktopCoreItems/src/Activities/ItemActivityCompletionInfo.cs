/*
 * Immutable record of how an item activity ended: its type, final state, end time and an optional
 * expected hash. The constructor throws through Guard.Requires for any state other than Completed,
 * Failed or Cancelled, so unfinished states cannot be recorded.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Activities
{
    public class ItemActivityCompletionInfo
    {
        #region Public Constructors

        public ItemActivityCompletionInfo(ItemActivityType activityType, ItemActivityState activityState,
                                          TimeSpan endTime, FileHash expectedHash = null)
        {
            Guard.Requires(activityState == ItemActivityState.Completed ||
                           activityState == ItemActivityState.Failed ||
                           activityState == ItemActivityState.Cancelled,
                            "activityState", string.Format("value '{0}' should be in range [Completed, Failed, Cancelled]", activityState));

            // Zero is rejected as well as negative values, so an end time must lie strictly after
            // TimeSpan.Zero.
            Guard.Requires(endTime > TimeSpan.Zero, "endTime", "should be > TimeSpan.Zero");

            ActivityType = activityType;
            ActivityState = activityState;
            EndTime = endTime;
            // Left null when the caller omits the optional argument.
            ExpectedHash = expectedHash;
        }

        #endregion

        #region Public Properties

        public ItemActivityType ActivityType { get; private set; }

        public ItemActivityState ActivityState { get; private set; }

        public TimeSpan EndTime { get; private set; }

        public FileHash ExpectedHash { get; private set; }

        #endregion
    }
}
