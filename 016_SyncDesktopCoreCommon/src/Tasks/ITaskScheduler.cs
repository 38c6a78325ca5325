/*
 * Schedules ITask instances into groups identified by Guid, returning an IScheduleItem for each.
 * Callers can cancel, stop, count or list items either one by one or by group. MaxRunningTasks can
 * be both read and set.
 */
using System;
using System.Collections.Generic;

namespace Sync.Desktop.Core.Common.Tasks
{
    public interface ITaskScheduler
    {
        int MaxRunningTasks { get; set; }

        IScheduleItem AddTask(ITask task, Guid groupID);

        /// <summary>
        /// A completion handler can be attached when scheduling, using the same event type as
        /// IScheduleItem.Completed.
        /// </summary>
        IScheduleItem AddTask(ITask task, Guid groupID, TimeSpan delay, TimeSpan? period = null,
            EventHandler<ScheduleItemCompletedEventArgs> scheduleItemCompletedEventHandler = null);

        /// <summary>
        /// Takes a starting period, a double multiplier and an optional maximum period in place of
        /// a single fixed period.
        /// </summary>
        IScheduleItem AddTask(ITask task, Guid groupID, TimeSpan delay, TimeSpan startingPeriod,
            double periodMultiplier, TimeSpan? maxPeriod = null,
            EventHandler<ScheduleItemCompletedEventArgs> scheduleItemCompletedEventHandler = null);

        /// <summary>
        /// Cancel and Stop are separate operations, and each comes in a per-item and a per-group
        /// form.
        /// </summary>
        void CancelTasks(IEnumerable<IScheduleItem> scheduleItems);

        void CancelTasksByGroups(IEnumerable<Guid> groupIDs);

        int GetScheduleItemCount();

        int GetScheduleItemCountByGroups(IEnumerable<Guid> groupIDs);

        IEnumerable<IScheduleItem> GetScheduleItems();

        IEnumerable<IScheduleItem> GetScheduleItemsByGroups(IEnumerable<Guid> groupIDs);

        void StopTasks(IEnumerable<IScheduleItem> scheduleItems);

        void StopTasksByGroups(IEnumerable<Guid> groupIDs);
    }
}
