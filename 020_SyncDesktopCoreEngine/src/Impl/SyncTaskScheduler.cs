/*
 * Limits how many sync tasks run at once. Each item state maps to a task group with its own cap,
 * and all groups share a total cap of MaxConcurrentTaskCount. The free slots for a state are the
 * smaller of what remains in the total and what remains in that state's group, and AddTask refuses
 * a task when that number is zero. Counting, stopping and cancelling all act on the configured
 * group IDs through the general task scheduler, which holds the actual tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Engine.Impl.Configuration;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl
{
    public sealed class SyncTaskScheduler : ISyncTaskScheduler
    {
        #region Constants and Fields

        /// <summary>
        /// The group caps built below add up to 17 (3 one-slot indexing groups, 4 upload groups of
        /// 3, then encryption and download at 1 each), so this total of 10 is the limit that binds
        /// when many groups are busy.
        /// </summary>
        private const int MaxConcurrentTaskCount = 10;
        private const int MaxConcurrentUploadTaskCount = 3;
        private const int MaxConcurrentDownloadTaskCount = 3;
        private const int MaxConcurrentComputeHashTaskCount = 1;

        private readonly ITaskScheduler taskScheduler;
        private readonly SyncTaskSchedulerConfiguration configuration;

        #endregion

        public SyncTaskScheduler(ITaskScheduler taskScheduler)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            this.taskScheduler = taskScheduler;
            this.configuration = BuildConfiguration();
        }

        #region Implementation of ISyncTaskScheduler

        public int GetTotalTaskSlotCount()
        {
            return configuration.MaxTotalConcurrentTaskCount;
        }

        public int GetTotalTaskSlotCount(ItemState itemState)
        {
            return configuration.GetGroupConfiguration(itemState).MaxConcurrentTaskCount;
        }

        public int GetFreeTaskSlotCount()
        {
            int currentTaskCount = taskScheduler.GetScheduleItemCountByGroups(configuration.GroupIDs);
            // Clamped at zero, so a count above the cap yields 0 instead of a negative number,
            // which AddTask relies on when it compares with zero.
            return Math.Max(configuration.MaxTotalConcurrentTaskCount - currentTaskCount, 0);
        }

        public int GetFreeTaskSlotCount(ItemState itemState)
        {
            var totalSlotCount = GetFreeTaskSlotCount();
            var groupConfiguration = configuration.GetGroupConfiguration(itemState);

            // A group cap at or above the total can never bind, so the group's own count is not
            // looked up; with the caps below (at most 3 against 10) this branch is not taken.
            if (groupConfiguration.MaxConcurrentTaskCount >= configuration.MaxTotalConcurrentTaskCount)
            {
                return totalSlotCount;
            }

            int taskCount = taskScheduler.GetScheduleItemCountByGroup(groupConfiguration.ID);
            int count = groupConfiguration.MaxConcurrentTaskCount - taskCount;

            // Example for an upload state: 7 tasks across all groups leave 3 in the total, and its
            // group cap of 3 with 2 running leaves 1, so the result is min(3, 1) = 1.
            return Math.Min(totalSlotCount, Math.Max(count, 0));
        }

        public IEnumerable<ISyncTask> GetScheduledTasks()
        {
            // Lazy query over all schedule items, not only the sync groups; it is re-evaluated on
            // each enumeration and drops tasks that are not ISyncTask.
            return taskScheduler
                .GetScheduleItems()
                .Select(si => si.Task)
                .OfType<ISyncTask>();
        }

        public void CancelAllTasks()
        {
            taskScheduler.CancelTasksByGroups(configuration.GroupIDs);
        }

        public void StopAllTasks()
        {
            taskScheduler.StopTasksByGroups(configuration.GroupIDs);
        }

        public void AddTask(ISyncTask task, Action<ISyncTask> onTaskCompleted)
        {
            Guard.NotNull(task, "task");
            Guard.NotNull(onTaskCompleted, "onTaskCompleted");

            TaskGroupConfiguration groupConfiguration = configuration.GetGroupConfiguration(task.ItemState);

            // Callers should check GetFreeTaskSlotCount for the state first, because a full group
            // or a full total makes this throw InvalidOperationException instead of queuing the
            // task.
            if (GetFreeTaskSlotCount(task.ItemState) == 0)
            {
                var message = string.Format(
                    "Cannot schedule task for '{0}'. Maximum allowed task count already scheduled.",
                    task.ItemState);
                throw new InvalidOperationException(message);
            }

            // Runs in the state's group with zero delay; the completion handler casts the task
            // back to ISyncTask, which holds because only ISyncTask instances are added here.
            taskScheduler.AddTask(
                task,
                groupConfiguration.ID,
                TimeSpan.Zero,
                null,
                (obj, args) => onTaskCompleted((ISyncTask)args.ScheduleItem.Task));
        }

        #endregion

        #region Helpers

        private static SyncTaskSchedulerConfiguration BuildConfiguration()
        {
            // Each NewGroup starts a group with its own cap, and the AddGroupItem calls that
            // follow join that group until the next NewGroup. LocalModified and LocalRestored
            // share one slot, and the map and chunk-copy states have no group of their own, so
            // they share the download group's single slot.
            return SyncTaskSchedulerConfiguration
                .CreateBuilder()
                .SetMaxTotalConcurrentTaskCount(MaxConcurrentTaskCount)

                // Indexing
                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentComputeHashTaskCount)
                .AddGroupItem(ItemState.RemoteAdded)

                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentComputeHashTaskCount)
                .AddGroupItem(ItemState.LocalAdded)

                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentComputeHashTaskCount)
                .AddGroupItem(ItemState.LocalModified)
                .AddGroupItem(ItemState.LocalRestored)

                // Uploading
                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentUploadTaskCount)
                .AddGroupItem(ItemState.UploadedForNewCloneFile)

                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentUploadTaskCount)
                .AddGroupItem(ItemState.UploadedForNewCloneFileRevision)

                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentUploadTaskCount)
                .AddGroupItem(ItemState.UploadedForMoveOrRenameOrRevision)

                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(MaxConcurrentUploadTaskCount)
                .AddGroupItem(ItemState.UploadedForDeletionNotification)

                // Encryption
                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(1)
                .AddGroupItem(ItemState.LocalForEncryption)

                // Downloading
                .NewGroup()
                .SetMaxGroupConcurrentTaskCount(1)
                .AddGroupItem(ItemState.DownloadedLocalMissing)
                .AddGroupItem(ItemState.DownloadedCloneModified)
                .AddGroupItem(ItemState.DownloadedCloneAdded)
                .AddGroupItem(ItemState.DownloadedCloneDeleted)
                .AddGroupItem(ItemState.DownloadedCloneMoved)
                .AddGroupItem(ItemState.DownloadedCloneRenamed)
                .AddGroupItem(ItemState.Downloaded)
                .AddGroupItem(ItemState.DownloadedEncryptionFinished)
                .AddGroupItem(ItemState.DownloadedLocalConflict)
                .AddGroupItem(ItemState.DownloadedLocalModifiedConflict)

                // Map
                .AddGroupItem(ItemState.CreatingMap)
                .AddGroupItem(ItemState.RefreshingMap)

                .AddGroupItem(ItemState.CopyingChunksFromLocalFile)

                .Build();
        }

        #endregion
    }
}
