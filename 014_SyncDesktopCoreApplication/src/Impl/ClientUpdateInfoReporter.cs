/*
 * Writes the client's update information to a JSON file named after the client ID, in a folder
 * taken from the application settings. SetClientUpdateInfo supplies the data, and
 * SetUpdateServiceUrlAndReportInfo replaces its service URL and writes at once. DoStart schedules
 * a task that calls ReportClientUpdateInfo, and DoStop stops it. One lock guards both the stored
 * info and each write, so the scheduled task and other callers never write the file at the same
 * time.
 */
using System;
using System.IO;
using NLog;
using Newtonsoft.Json;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Updater.Common.Dto;
using Sync.Desktop.Updater.Common.Entities;

namespace Sync.Desktop.Core.Application.Impl
{
    public class ClientUpdateInfoReporter : Service, IClientUpdateInfoReporter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan ClientUpdateRepotingInterval = TimeSpan.FromMinutes(30);
        private readonly ITaskScheduler taskScheduler;
        /// <summary>
        /// Read once in the constructor, so this instance does not pick up later changes to the
        /// setting.
        /// </summary>
        private readonly string clientUpdateInfoStoragePath;
        private readonly object lockObject = new object();
        private ClientUpdateInfo clientUpdateInfo;
        private IScheduleItem reportClientUpdateInfoScheduleItem;


        public ClientUpdateInfoReporter(ITaskScheduler taskScheduler, IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            this.taskScheduler = taskScheduler;
            this.clientUpdateInfoStoragePath = applicationSettingsManager.GetSettings().ClientUpdateInfosStoragePath;
        }

        public void SetClientUpdateInfo(ClientUpdateInfo clientUpdateInfo)
        {
            Guard.NotNull(clientUpdateInfo, "clientUpdateInfo");

            lock (this.lockObject)
            {
                this.clientUpdateInfo = clientUpdateInfo;
            }
        }

        public void SetUpdateServiceUrlAndReportInfo(string updateServiceUrl)
        {
            Guard.NotNullOrEmpty(updateServiceUrl, "updateServiceUrl");
            lock (this.lockObject)
            {
                // ReportClientUpdateInfo takes the same lock again; C# locks are reentrant for the
                // thread that holds them, so this nested call does not deadlock.
                this.clientUpdateInfo = this.clientUpdateInfo.CopyWithUpdateServiceUrl(updateServiceUrl);
                this.ReportClientUpdateInfo();
            }
        }

        public void ReportClientUpdateInfo()
        {
            // The folder check runs outside the lock. A missing folder is logged and the write is
            // skipped without throwing.
            if (!Directory.Exists(clientUpdateInfoStoragePath))
            {
                Logger.Error("Failed to report client update details. Directory '{0}' does not exist.", this.clientUpdateInfoStoragePath);
                return;
            }

            lock (this.lockObject)
            {
                try
                {
                    // Each write stamps a copy of the info with the current UTC time and leaves
                    // the stored info unchanged.
                    ClientUpdateInfoDto clientUpdateInfoDto = this.clientUpdateInfo.CopyWithTimeStamp(DateTime.UtcNow).ToDto();
                    // File.CreateText overwrites any existing file, so each client ID keeps one
                    // current file in the folder.
                    using (var file = File.CreateText(Path.Combine(this.clientUpdateInfoStoragePath, string.Format("{0}.json", this.clientUpdateInfo.ClientID))))
                    {
                        new JsonSerializer().Serialize(file, clientUpdateInfoDto);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to report client update details");
                }
            }
        }

        protected override void DoStart()
        {
            // The task is added with TimeSpan.Zero and the 30-minute ClientUpdateRepotingInterval.
            // The returned schedule item is kept so that DoStop can stop the task.
            this.reportClientUpdateInfoScheduleItem = this.taskScheduler.AddTask(
                new ReportClientUpdateDetailsTask(this),
                DefaultTaskGroupID,
                TimeSpan.Zero,
                ClientUpdateRepotingInterval);
        }

        protected override void DoStop()
        {
            // The item is still null if DoStart never ran.
            if (this.reportClientUpdateInfoScheduleItem != null)
            {
                this.taskScheduler.StopTask(this.reportClientUpdateInfoScheduleItem);
            }
        }

        /// <summary>
        /// Scheduler task whose only work is to call back into the owning reporter on each run.
        /// </summary>
        private class ReportClientUpdateDetailsTask : Task
        {
            private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

            private readonly ClientUpdateInfoReporter clientUpdateInfoReporter;

            public ReportClientUpdateDetailsTask(ClientUpdateInfoReporter clientUpdateInfoReporter)
                : base(ClassLogger)
            {
                this.clientUpdateInfoReporter = clientUpdateInfoReporter;
            }

            protected override void DoWork()
            {
                this.clientUpdateInfoReporter.ReportClientUpdateInfo();
            }
        }
    }
}
