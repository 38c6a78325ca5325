/*
 * Runs a background loop that applies per-item-state rules to the items the item manager reports
 * as pending. DoStart subscribes to rule and item manager events and schedules ProcessRulesTask.
 * Each of those events calls RequestProcessRules, which signals an auto-reset event the loop waits
 * on. The loop sleeps until signalled, but polls every five seconds while activities have failed
 * or a local full scan is running. DoStop signals the event so the loop can see the stop status
 * and exit, then stops sync tasks and removes the subscriptions DoStart added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Engine.Impl.Rules;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl
{
    public sealed class SyncEngine : Service, ISyncEngine, IDisposable
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly TimeSpan ProcessRulesTaskPeriod = TimeSpan.FromSeconds(5);

        private readonly ISyncEngineContext context;
        private readonly ITaskScheduler taskScheduler;
        private readonly IItemManager itemManager;
        private readonly ISyncTaskScheduler syncTaskScheduler;

        /// <summary>
        /// Copied from the rule provider at construction; ToDictionary throws ArgumentException if
        /// the provider yields the same item state twice, so each state has at most one rule.
        /// </summary>
        private readonly Dictionary<ItemState, SyncEngineRule> rules;

        /// <summary>
        /// Starts signalled, so the loop's first wait returns at once and a pass runs as soon as
        /// the task starts. Being auto-reset, several Set calls made before the next wait collapse
        /// into a single pass.
        /// </summary>
        private readonly AutoResetEvent processRulesAutoResetEvent = new AutoResetEvent(initialState: true);

        /// <summary>
        /// Written by OnActivityCompleted and read by the rules loop; while it is true,
        /// WaitProcessRulesReady uses the five-second timeout, so passes keep running without any
        /// event.
        /// </summary>
        private volatile bool hasFailedActivities;

        /// <summary>
        /// Refreshed in ProcessRules whenever LocalAdded is among the states to process; while it
        /// is true the loop polls, so LocalAdded items get a pass soon after the scan ends even if
        /// no event arrives.
        /// </summary>
        private volatile bool isFullScanInProgress;

        private IScheduleItem processRulesScheduleItem;

        public SyncEngine(
            ITaskScheduler taskScheduler,
            IItemManager itemManager,
            ISyncEngineContextFactory syncEngineContextFactory,
            ISyncTaskScheduler syncTaskScheduler,
            ISyncEngineRuleProvider syncEngineRuleProvider)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(syncEngineContextFactory, "syncEngineContextFactory");

            this.taskScheduler = taskScheduler;
            this.itemManager = itemManager;
            this.syncTaskScheduler = syncTaskScheduler;

            this.rules = syncEngineRuleProvider.GetRules()
                .ToDictionary(x => x.Key, x => x.Value);

            this.context = syncEngineContextFactory.Create(syncTaskScheduler);
        }

        public bool HasFileTransferHistory => this.context.FileTransferHistoryManager.HasItems;

        /// <summary>
        /// Narrower than CanProcessRules: while paused or suspended the loop keeps running, but
        /// each pass returns immediately.
        /// </summary>
        private bool ShouldProcessRules =>
            Status == ServiceStatus.Started || Status == ServiceStatus.ResumeRequested || Status == ServiceStatus.StartRequested;

        public IEnumerable<FileTransferHistoryItem> GetFileTransferHistoryItems(int maxItemCount)
        {
            Guard.Requires(maxItemCount > 0, "maxItemCount");
            return this.context.FileTransferHistoryManager.GetItems(maxItemCount);
        }

        public SyncProgress GetSyncProgress()
        {
            return SyncProgressHelper.CalculateSyncProgress(context);
        }

        public void Dispose()
        {
            // Stopping first lets the rules loop leave its wait before the event it waits on is
            // disposed.
            if (CanStop)
            {
                this.Stop();
            }

            this.processRulesAutoResetEvent.Dispose();
        }

        protected override void DoStart()
        {
            foreach (SyncEngineRule syncEngineRule in this.rules.Values)
            {
                syncEngineRule.TaskCompleted += this.OnRuleTaskCompleted;
            }

            this.itemManager.ItemsForSyncingAdded += this.OnItemsForSyncingAdded;
            this.itemManager.ActivityCompleted += this.OnActivityCompleted;
            this.itemManager.AggregationFinished += this.OnAggregationFinished;
            this.processRulesScheduleItem = this.taskScheduler.AddTask(new ProcessRulesTask(this), this.DefaultTaskGroupID);
        }

        protected override void DoStop()
        {
            // Process rules already finished when it is a ProcessRulesScheduleItem.State.StopRequested.
            this.RequestProcessRules();
            // The Set above comes before stopping the task so that a loop blocked in
            // WaitProcessRulesReady wakes, sees the stop status through CanProcessRules and
            // returns.
            this.taskScheduler.StopTask(this.processRulesScheduleItem);
            this.processRulesScheduleItem = null;

            this.syncTaskScheduler.StopAllTasks();
            
            this.itemManager.ItemsForSyncingAdded -= this.OnItemsForSyncingAdded;
            this.itemManager.ActivityCompleted -= this.OnActivityCompleted;
            this.itemManager.AggregationFinished -= this.OnAggregationFinished;

            foreach (SyncEngineRule syncEngineRule in this.rules.Values)
            {
                syncEngineRule.TaskCompleted -= this.OnRuleTaskCompleted;
            }
        }

        protected override void DoSuspend()
        {
            // Only running sync tasks are stopped; the rules loop stays alive, and its passes
            // return early while the status is outside the three that ShouldProcessRules accepts,
            // until DoResume signals again.
            this.syncTaskScheduler.StopAllTasks();
        }

        protected override void DoResume()
        {
            this.RequestProcessRules();
        }

        private void RequestProcessRules()
        {
            this.processRulesAutoResetEvent.Set();
        }

        private bool WaitProcessRulesReady()
        {
            if (this.hasFailedActivities || this.isFullScanInProgress)
            {
                // The WaitOne result is ignored, so a timeout and a signal both lead to a pass.
                return this.processRulesAutoResetEvent.WaitOne(ProcessRulesTaskPeriod);
            }

            return this.processRulesAutoResetEvent.WaitOne(TimeSpans.Infinite);
        }

        private bool CanProcessRules()
        {
            return !(this.Status.IsOneOf(ServiceStatus.StopRequested, ServiceStatus.Stopped));
        }

        private void ProcessRules()
        {
            if (!this.ShouldProcessRules)
            {
                return;
            }

            // States run in the order the provider returns them, skipping any without a rule.
            // ItemManager must also implement IItemProvider, or this cast throws
            // InvalidCastException.
            foreach (ItemState itemState in ((IItemProvider) this.context.ItemManager).GetStatesToProcess())
            {
                if (!this.rules.ContainsKey(itemState))
                {
                    continue;
                }

                if (itemState == ItemState.LocalAdded)
                {
                    // The assignment inside the condition stores the indexer's flag for
                    // WaitProcessRulesReady; LocalAdded is skipped while a full scan runs.
                    if ((this.isFullScanInProgress = this.context.LocalIndexer.IsFullScanInProgress))
                    {
                        continue;
                    }
                }

                Logger.Trace("Processing rule for item state {0}", itemState);
                this.rules[itemState].Process(this.context);
            }

            // The status can change while rules run; if it moved to paused, suspended or stopping,
            // any sync tasks the rules just scheduled are stopped again.
            if (this.Status.IsOneOf(ServiceStatus.Paused, ServiceStatus.Suspended, ServiceStatus.StopRequested, ServiceStatus.Stopped))
            {
                this.syncTaskScheduler.StopAllTasks();
            }
        }

        private void OnRuleTaskCompleted(object sender, EventArgs eventArgs)
        {
            this.RequestProcessRules();
        }

        private void OnAggregationFinished(object o, AggregationFinishedEventArgs eventArgs)
        {
            this.RequestProcessRules();
        }

        private void OnActivityCompleted(object sender, ActivityCompletedEventArgs eventArgs)
        {
            // Overwritten on every completion, so a later report without failures returns the loop
            // to waiting only on signals.
            this.hasFailedActivities = eventArgs.HasFailedActivities;
            this.RequestProcessRules();
        }

        private void OnItemsForSyncingAdded(object o, ItemsForSyncingAddedEventArgs eventArgs)
        {
            this.RequestProcessRules();
        }

        private class ProcessRulesTask : Common.Tasks.Impl.Task
        {
            private static readonly NLog.Logger ClassLogger = LogManager.GetCurrentClassLogger();

            private readonly SyncEngine syncEngine;

            public ProcessRulesTask(SyncEngine syncEngine)
                : base(ClassLogger)
            {
                Guard.NotNull(syncEngine, "syncEngine");
                this.syncEngine = syncEngine;
            }

            protected override void DoWork()
            {
                // Checked before and after the wait so that a wake-up caused by DoStop does not
                // start another pass. Exceptions from a pass are logged and the loop goes on, so
                // one failing rule does not end rule processing.
                while (this.syncEngine.CanProcessRules())
                {
                    this.syncEngine.WaitProcessRulesReady();

                    if (this.syncEngine.CanProcessRules())
                    {
                        try
                        {
                            this.syncEngine.ProcessRules();
                        }
                        catch (Exception exception)
                        {
                            this.Logger.Error(exception, "Error occurred while processing rules");
                        }
                    }
                }
            }
        }
    }
}
