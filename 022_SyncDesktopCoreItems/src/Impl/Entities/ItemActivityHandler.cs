using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    /// <summary>
    /// Represents an activity that is associated with an item.
    /// </summary>
    /// <remarks>
    /// There can be several instantiations of activities with the same type regarding a given item. However, in this model, 
    /// after an activity is successfully completed, it is assumed that the item does not have anymore activities of the same type 
    /// associated with it. The design guarantees that by removing the activity from the item when it completes (rather than 
    /// transitioning it to the <see cref="ItemActivityState.Completed"/> state), so that a new activity (of the same type) can 
    /// be started afterwards on the given item.
    /// </remarks>
    internal class ItemActivityHandler
    {
        #region Fields

        private ItemActivity innerActivity;

        #endregion

        #region Properties

        public bool IsRunning
        {
            get { return innerActivity != null && innerActivity.State == ItemActivityState.Running; }
        }

        public ItemActivityType? Type
        {
            get { return innerActivity?.Type; }
        }

        #endregion

        #region Methods

        public bool CanStartActivity(ItemActivityStartInfo startInfo)
        {
            Guard.NotNull(startInfo, nameof(startInfo));

            if (innerActivity == null)
            {
                return true;
            }

            return (innerActivity.Type == startInfo.ActivityType && innerActivity.CanRestart(startInfo.StartTime, startInfo.RetryDelay))
                    || (innerActivity.Type != startInfo.ActivityType && innerActivity.State == ItemActivityState.Failed);
        }

        public void CompleteActivity(ItemActivityCompletionInfo completionInfo)
        {
            Guard.NotNull(completionInfo, nameof(completionInfo));
            Guard.Requires(
                    completionInfo.ActivityState == ItemActivityState.Completed
                            || completionInfo.ActivityState == ItemActivityState.Failed
                            || completionInfo.ActivityState == ItemActivityState.Cancelled,
                    nameof(completionInfo),
                    $"value '{completionInfo.ActivityState}' should be one of [Completed, Failed, Cancelled]");

            if (innerActivity == null || innerActivity.State != ItemActivityState.Running)
            {
                return;
            }

            if (completionInfo.ActivityState == ItemActivityState.Failed)
            {
                innerActivity.Fail(completionInfo.EndTime);
                return;
            }

            innerActivity = null;
        }

        public void StartActivity(ItemActivityStartInfo startInfo)
        {
            if (!CanStartActivity(startInfo))
            {
                throw new InvalidOperationException("Activity cannot be started.");
            }

            if (innerActivity == null || (innerActivity.Type != startInfo.ActivityType && innerActivity.State == ItemActivityState.Failed))
            {
                innerActivity = new ItemActivity(startInfo.ActivityType, startInfo.StartTime);
                return;
            }

            innerActivity.Restart(startInfo.StartTime, startInfo.RetryDelay);
        }

        public void ForceCompleteActivity()
        {
            innerActivity = null;
        }

        public bool IsOfType(ItemActivityType activityType)
        {
            return innerActivity != null && innerActivity.Type == activityType;
        }

        public ItemActivityHandlerDto ConvertToDto()
        {
            var dto = new ItemActivityHandlerDto();
            dto.IsRunning = IsRunning;
            if (innerActivity != null)
            {
                dto.ActivityType = innerActivity.Type;
                dto.State = innerActivity.State;
            }

            return dto;
        }

        #endregion

        public override string ToString()
        {
            return $"{nameof(innerActivity)}: {innerActivity}, {nameof(IsRunning)}: {IsRunning}";
        }
    }
}
