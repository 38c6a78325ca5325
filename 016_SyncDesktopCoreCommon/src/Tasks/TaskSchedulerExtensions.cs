/*
 * Single-item and single-group forms of the ITaskScheduler methods. Each one checks its arguments
 * and passes the one value as a sequence to the matching plural method, so behavior for missing
 * items or unknown groups is the plural method's. With TaskScheduler, the Cancel forms return at
 * once, the Stop forms block until the targeted items have raised Completed, and the count and
 * query forms reflect the schedule as it stood when they ran.
 */
namespace Sync.Desktop.Core.Common.Tasks {
    using System;
    
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;
    
    public static class TaskSchedulerExtensions {
        public static void CancelTasksByGroup (this ITaskScheduler taskScheduler, Guid groupID) {
            Guard.NotNull (taskScheduler, "taskScheduler");
            
            taskScheduler.CancelTasksByGroups (groupID.AsEnumerable ());
        }
        
        public static void CancelTask (this ITaskScheduler taskScheduler, IScheduleItem scheduleItem) {
            Guard.NotNull (taskScheduler, "taskScheduler");
            Guard.NotNull (scheduleItem, "scheduleItem");
            
            taskScheduler.CancelTasks (scheduleItem.AsEnumerable ());
        }
        
        public static int GetScheduleItemCountByGroup (this ITaskScheduler taskScheduler, Guid groupID) {
            Guard.NotNull (taskScheduler, "taskScheduler");
            
            return taskScheduler.GetScheduleItemCountByGroups (groupID.AsEnumerable ());
        }
        
        public static System.Collections.Generic.IEnumerable<IScheduleItem> GetScheduleItemsByGroup (this ITaskScheduler taskScheduler, Guid groupID) {
            Guard.NotNull (taskScheduler, "taskScheduler");
            
            return taskScheduler.GetScheduleItemsByGroups (groupID.AsEnumerable ());
        }
        
        /// <summary>
        /// With TaskScheduler this waits, without a time limit, for a running task to return before
        /// the call returns.
        /// </summary>
        public static void StopTask (this ITaskScheduler taskScheduler, IScheduleItem scheduleItem) {
            Guard.NotNull (taskScheduler, "taskScheduler");
            Guard.NotNull (scheduleItem, "scheduleItem");
            
            taskScheduler.StopTasks (scheduleItem.AsEnumerable ());
        }
        
        /// <summary>
        /// Waits until every item in the group has raised Completed, so calling it from a Completed
        /// handler of one of that group's items would wait on that handler's own completion.
        /// </summary>
        public static void StopTasksByGroup (this ITaskScheduler taskScheduler, Guid groupID) {
            Guard.NotNull (taskScheduler, "taskScheduler");
            
            taskScheduler.StopTasksByGroups (groupID.AsEnumerable ());
        }
    }
}
