/*
 * Describes one scheduled ITask: its group Guid, next run time, optional period, status, and a
 * Completed event.
 */
using System;

namespace Sync.Desktop.Core.Common.Tasks
{
    public interface IScheduleItem
    {
        event EventHandler<ScheduleItemCompletedEventArgs> Completed;

        Guid GroupID { get; }

        TimeSpan NextRunTime { get; }

        TimeSpan? Period { get; }

        ScheduleItemStatus Status { get; }

        ITask Task { get; }
    }
}
