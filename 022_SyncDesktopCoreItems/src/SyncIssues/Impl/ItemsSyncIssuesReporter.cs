/*
 * Turns item manager events into sync issue reports and fixes. While started, it listens to five
 * item manager events: items reaching Synced or DoesNotNeedSync, removed items and removed
 * mappings update or clear tracked issues, reported issues pass straight through, and finished
 * activities mark the issue types linked to their activity type as fixed for each affected path. A
 * scheduled task also compares the item count with a safe limit at a set interval and raises or
 * clears LargeNumberOfItemsCreated. DoStart and DoStop attach and detach these handlers and the
 * task as a pair.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.SyncIssues.Impl
{
    public class ItemsSyncIssuesReporter : Service, IItemsSyncIssuesReporter
    {
        /// <summary>
        /// Shared with CheckItemsCountTask, which receives it in its constructor.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IItemManager itemManager;

        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        private readonly ITaskScheduler taskScheduler;

        private readonly IItemsApplicationSettingsProvider itemsApplicationSettingsProvider;

        /// <summary>
        /// Lists, per activity type, the issue types a finished activity of that type may have
        /// resolved; activity types not listed here report no fixes.
        /// </summary>
        private readonly Dictionary<ItemActivityType, List<SyncIssueTypes>> activityToIssuesMapping =
            new Dictionary<ItemActivityType, List<SyncIssueTypes>>
            {
                {
                    ItemActivityType.Download, new List<SyncIssueTypes>
                    {
                        SyncIssueTypes.ItemDownloadError,
                        SyncIssueTypes.ItemMaxDownloadAttemptsReached
                    }
                },
                {
                    ItemActivityType.DeleteLocally, new List<SyncIssueTypes>
                    {
                        SyncIssueTypes.ItemUploadError
                    }
                },
                {
                    ItemActivityType.Upload, new List<SyncIssueTypes>
                    {
                        SyncIssueTypes.ItemUploadError,
                        SyncIssueTypes.ItemMaxUploadAttemptsError
                    }
                }
            };

        /// <summary>
        /// Threshold for the item count check; starts at 500000 and can be replaced by
        /// SetMaxSafeItemsCount at any time, with the next check using the new value.
        /// </summary>
        private int itemsCountSafeLimit;

        public ItemsSyncIssuesReporter(
            IItemManager itemManager,
            ISyncIssuesTrackingService syncIssuesTrackingService,
            ITaskScheduler taskScheduler,
            IItemsApplicationSettingsProvider itemsApplicationSettingsProvider)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(itemsApplicationSettingsProvider, "itemsApplicationSettingsProvider");

            this.itemManager = itemManager;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
            this.taskScheduler = taskScheduler;
            this.itemsApplicationSettingsProvider = itemsApplicationSettingsProvider;

            itemsCountSafeLimit = 500000;
        }

        /// <summary>
        /// No range check: a value of zero or below makes every check that runs report the issue,
        /// since a count of zero or more is never below it.
        /// </summary>
        public void SetMaxSafeItemsCount(int value)
        {
            this.itemsCountSafeLimit = value;
        }

        protected override void DoStart()
        {
            base.DoStart();

            itemManager.ActivityCompleted += ItemManagerOnActivityCompleted;
            itemManager.SyncIssueReported += ItemManagerOnSyncIssueReported;
            itemManager.ItemRemoved += ItemManagerOnItemRemoved;
            itemManager.MappingRemoved += ItemManagerOnMappingRemoved;
            itemManager.ItemChanged += ItemManagerOnItemChanged;

            // The task is added with TimeSpan.Zero and the configured
            // MaxSafeItemsCountCheckInterval under DefaultTaskGroupID, which DoStop uses to stop
            // it.
            taskScheduler.AddTask(
                new CheckItemsCountTask(Logger, this),
                DefaultTaskGroupID,
                TimeSpan.Zero,
                itemsApplicationSettingsProvider.MaxSafeItemsCountCheckInterval);
        }


        protected override void DoStop()
        {
            // Detaches the same five handlers attached in DoStart so the item manager stops
            // calling them; base.DoStop runs last, after handlers and task are gone.
            itemManager.ActivityCompleted -= ItemManagerOnActivityCompleted;
            itemManager.SyncIssueReported -= ItemManagerOnSyncIssueReported;
            itemManager.ItemRemoved -= ItemManagerOnItemRemoved;
            itemManager.MappingRemoved -= ItemManagerOnMappingRemoved;
            itemManager.ItemChanged -= ItemManagerOnItemChanged;
            taskScheduler.StopTasksByGroup(DefaultTaskGroupID);

            base.DoStop();
        }

        private void ItemManagerOnItemChanged(object sender, ItemChangedEventArgs itemChangedEventArgs)
        {
            // Only Synced and DoesNotNeedSync are reported; any other state change is ignored. The
            // two checks are separate ifs, but one state can match at most one.
            if (itemChangedEventArgs.Item.State == ItemState.Synced)
            {
                syncIssuesTrackingService.ReportItemPassedToSyncedState(
                    new AffectedItemInfo(
                        itemChangedEventArgs.Item.PathMapping.LocalPath,
                        itemChangedEventArgs.Item.PathMapping.ServerPath));
            }

            if (itemChangedEventArgs.Item.State == ItemState.DoesNotNeedSync)
            {
                syncIssuesTrackingService.ReportItemPassedToDoesNeedSyncState(
                    new AffectedItemInfo(
                        itemChangedEventArgs.Item.PathMapping.LocalPath,
                        itemChangedEventArgs.Item.PathMapping.ServerPath));
            }
        }

        private void ItemManagerOnMappingRemoved(object sender, MappingRemovedEventArgs mappingRemovedEventArgs)
        {
            // Clears issues for the mapping's path and all its children in one call.
            syncIssuesTrackingService.RemoveIssuesForPathAndChildren(
                   new AffectedItemInfo(
                       mappingRemovedEventArgs.Mapping.LocalPath,
                       mappingRemovedEventArgs.Mapping.ServerPath));
        }

        private void ItemManagerOnItemRemoved(object sender, ItemRemovedEventArgs itemRemovedEventArgs)
        {
            // Clears only issues recorded for the deleted item itself, unlike the mapping case,
            // which also covers children.
            syncIssuesTrackingService.RemoveIssuesForDeletedItem(
                new AffectedItemInfo(
                    itemRemovedEventArgs.ItemDto.PathMapping.LocalPath,
                    itemRemovedEventArgs.ItemDto.PathMapping.ServerPath));
        }

        private void ItemManagerOnSyncIssueReported(object sender, SyncIssuesReportedEventArgs syncIssuesReportedEventArgs)
        {
            syncIssuesTrackingService.ReportSyncIssue(
                syncIssuesReportedEventArgs.IssueType,
                syncIssuesReportedEventArgs.AffectedItem);
        }

        private void ItemManagerOnActivityCompleted(object sender, ActivityCompletedEventArgs eventArgs)
        {
            // Both cancelled and completed activities count as fixes; other states, and activity
            // types missing from the map, report nothing. Example: an Upload completed for two
            // path mappings sends ItemUploadError and ItemMaxUploadAttemptsError fixes for each,
            // four reports in all.
            if (eventArgs.ActivityState.IsOneOf(ItemActivityState.Cancelled, ItemActivityState.Completed)
                && this.activityToIssuesMapping.ContainsKey(eventArgs.ActivityType))
            {
                activityToIssuesMapping[eventArgs.ActivityType].ForEach(x =>
                {
                    ReportPossibleIssuesFix(eventArgs.ItemPathMappings, x);
                });
            }
        }

        private void ReportPossibleIssuesFix(IEnumerable<PathMapping> mappings, SyncIssueTypes type)
        {
            // Each mapping is reported on its own; an empty sequence reports nothing.
            foreach (var currentMapping in mappings)
            {
                this.syncIssuesTrackingService.ReportSuccesOnSyncOperation(
                    new SyncOperationSuccessInfo(
                        new AffectedItemInfo(currentMapping.LocalPath, currentMapping.ServerPath),
                        type));
            }
        }


        private void CheckItemsCount()
        {
            // Reads the status through IService and skips the check while the item manager is not
            // started, so the issue is neither raised nor cleared then.
            if (((IService)this.itemManager).Status != ServiceStatus.Started)
            {
                return;
            }

            // With the default limit of 500000, a count of 500000 raises the issue and 499999
            // reports it fixed; the result is sent on every run, not only when it changes.
            if (this.itemManager.ItemsCount >= this.itemsCountSafeLimit)
            {
                this.syncIssuesTrackingService
                    .ReportSyncIssue(SyncIssueTypes.LargeNumberOfItemsCreated);
            }
            else
            {
                this.syncIssuesTrackingService
                    .ReportFixForIssueWithoutAffectedItem(SyncIssueTypes.LargeNumberOfItemsCreated);
            }
        }

        /// <summary>
        /// Scheduled task whose work is one count check; as a nested class it can call the
        /// reporter's private CheckItemsCount.
        /// </summary>
        private class CheckItemsCountTask : Task
        {
            private readonly ItemsSyncIssuesReporter reporter;

            public CheckItemsCountTask(Logger logger, ItemsSyncIssuesReporter reporter)
                : base(logger)
            {
                this.reporter = reporter;
            }

            protected override void DoWork()
            {
                this.reporter.CheckItemsCount();
            }
        }
    }
}
