/*
 * Periodically writes one status line to the log covering process resource use, sync progress,
 * message-bus connection and item counts. Starting the service registers a nested
 * PerformanceLoggingTask with the task scheduler, using a ten-minute first delay and an hourly
 * interval. Stopping the service stops that stored task. Each run calls back into
 * LogCounterValues, which gathers the values into a key/value map and joins them into one Info
 * entry. Initialize must supply the application service before the first run, because the progress
 * figures are read from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using NLog;

namespace Sync.Desktop.Core.Application.Impl
{
    public class ApplicationStatusLoggingService : Service, IApplicationStatusLoggingService
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly TimeSpan FirstReportDelay = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan LogReportingInterval = TimeSpan.FromHours(1);

        private readonly ITaskScheduler taskScheduler;
        private readonly IItemManager itemManager;
        private readonly ITimeService timeService;
        private readonly IMessageBusClient messageBusClient;

        /// <summary>
        /// Set only through Initialize, not the constructor. LogCounterValues dereferences it, so a
        /// run before Initialize would fail with a null reference.
        /// </summary>
        private ISyncEngineApplicationService applicationService;
        /// <summary>
        /// Kept from AddTask so that DoStop stops exactly this task rather than a whole task group.
        /// </summary>
        private IScheduleItem loggingTask;

        public ApplicationStatusLoggingService(ITaskScheduler taskScheduler, ITimeService timeService, IItemManager itemManager, IMessageBusClient messageBusClient)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(messageBusClient, "messageBusClient");

            this.taskScheduler = taskScheduler;
            this.timeService = timeService;
            this.itemManager = itemManager;
            this.messageBusClient = messageBusClient;
        }

        public void Initialize(ISyncEngineApplicationService applicationService)
        {
            Guard.NotNull(applicationService, "applicationService");
            this.applicationService = applicationService;
        }

        protected override void DoStart()
        {
            this.loggingTask = this.taskScheduler.AddTask(new PerformanceLoggingTask(this), DefaultTaskGroupID, FirstReportDelay, LogReportingInterval);
        }

        protected override void DoStop()
        {
            this.taskScheduler.StopTask(this.loggingTask);
        }

        /// <summary>
        /// Divides in decimal and rounds with Math.Round's default banker's rounding. For example,
        /// 1,572,864 bytes is 1.5 MB and becomes 2, and 2,621,440 bytes is 2.5 MB and also becomes
        /// 2.
        /// </summary>
        private static int ConvertBytesToMb(long bytes)
        {
            const decimal ConversionRate = 1024 * 1024;
            return (int)Math.Round(bytes / ConversionRate);
        }

        private void LogCounterValues()
        {
            IDictionary<string, object> logMap = new Dictionary<string, object>();

            var currentTime = this.timeService.GetCurrentTime();
            var currentProcess = Process.GetCurrentProcess();

            logMap["UptimeMin"] = (int)Math.Round(currentTime.TotalMinutes);
            logMap["CpuTimeSec"] = (int)currentProcess.TotalProcessorTime.TotalSeconds;

            var processMemory = currentProcess.WorkingSet64;
            var processPeakMemory = currentProcess.PeakWorkingSet64;
            // The memory figures are copied into locals first so the Process handle can be
            // released right away; nothing after this line reads currentProcess.
            currentProcess.Dispose();
            logMap["ProcessMemoryMB"] = ConvertBytesToMb(processMemory);
            logMap["ProcessPeakMemoryMB"] = ConvertBytesToMb(processPeakMemory);
            logMap["GCMemoryMB"] = ConvertBytesToMb(GC.GetTotalMemory(false));

            var syncProgress = this.applicationService.GetSyncProgress();
            logMap["UploadingFiles"] = syncProgress.Upload.RemainingFiles;
            logMap["UploadingMB"] = ConvertBytesToMb(syncProgress.Upload.RemainingBytes);
            logMap["UploadSpeedBps"] = syncProgress.Upload.Speed;
            logMap["DownloadingFiles"] = syncProgress.Download.RemainingFiles;
            logMap["DownloadingMB"] = ConvertBytesToMb(syncProgress.Download.RemainingBytes);
            logMap["DownloadSpeedBps"] = syncProgress.Download.Speed;

            logMap["WebSocketTotalUpTime"] = (int)Math.Round(this.messageBusClient.TotalConnectionUpTime.TotalMinutes);

            // Every ItemState value is seeded with zero so the increment inside the item callback
            // never hits a missing key.
            var itemStateCount = new Dictionary<ItemState, int>();
            foreach (var itemState in Enum.GetValues(typeof(ItemState)))
            {
                itemStateCount[(ItemState)itemState] = 0;
            }

            // These long counters are captured by the callback below and bumped once per item it
            // receives. A single item can count toward both the syncable and the need-sync totals.
            long itemCount = 0, syncableItemCount = 0, needSyncItemCount = 0;
            this.itemManager.ForEachItem<IItem>(ItemQueries.Create<IItem>().BuildWithDefaultOptions(), (item) =>
            {
                itemCount++;
                if (item.IsSyncEnabled)
                {
                    syncableItemCount++;
                }
                if (item.NeedsSync)
                {
                    needSyncItemCount++;
                }
                itemStateCount[item.State]++;
            });
            logMap["ItemCount"] = itemCount;
            logMap["SyncableItemCount"] = syncableItemCount;
            logMap["NeedSyncItemCount"] = needSyncItemCount;
            logMap["IsSyncNeeded"] = this.itemManager.IsSyncNeeded;
            logMap["UserFileSpaceRevision"] = this.itemManager.GetCurrentUserFileSpace().FileSpaceServerRevision;
            logMap["IsUsingProxy"] = this.messageBusClient.IsUsingProxy;

            // Only states that actually occurred are reported, as keys like State_<name>, which
            // keeps the line short.
            foreach (var state in itemStateCount.Where(kvp => kvp.Value > 0))
            {
                logMap["State_" + state.Key] = state.Value;
            }

            // Produces a single line such as 'UptimeMin=61; CpuTimeSec=12; ProcessMemoryMB=140',
            // so one log entry holds the whole snapshot.
            var reportLine = string.Join("; ", logMap.Select(kv => string.Format("{0}={1}", kv.Key, kv.Value)));

            Logger.Info("{0}", reportLine);
        }

        /// <summary>
        /// Scheduled wrapper that forwards each run to the owner's private LogCounterValues. Being
        /// nested is what gives it access to that private method.
        /// </summary>
        private class PerformanceLoggingTask : global::Sync.Desktop.Core.Common.Tasks.Impl.Task
        {
            private static readonly NLog.Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly ApplicationStatusLoggingService owner;

            public PerformanceLoggingTask(ApplicationStatusLoggingService owner)
                : base(TaskLogger)
            {
                this.owner = owner;
            }

            protected override void DoWork()
            {
                this.owner.LogCounterValues();
            }
        }
    }
}
