/*
 * Extension method that maps a finished TaskStatus to the final ItemActivityState used for
 * activity completion; any status not listed throws InvalidOperationException.
 */
using System;
using Sync.Desktop.Core.Common.Tasks;

namespace Sync.Desktop.Core.Items.Activities
{
    public static class ItemActivityStateConverter
    {
        public static ItemActivityState ToItemActivityState(this TaskStatus taskStatus)
        {
            switch (taskStatus)
            {
                case TaskStatus.Succeeded:
                    return ItemActivityState.Completed;
                // A task that never ran, whether created or still waiting, is reported as
                // Cancelled, the same as an explicit cancellation.
                case TaskStatus.Created:
                case TaskStatus.WaitingToRun:
                case TaskStatus.Cancelled:
                    return ItemActivityState.Cancelled;
                case TaskStatus.Failed:
                    return ItemActivityState.Failed;
                default:
                    throw new InvalidOperationException("Can't convert unfinished states");
            }
        }
    }
}
