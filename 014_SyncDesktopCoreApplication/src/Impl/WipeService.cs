/*
 * Polls the server for this client's status and restarts the application in wipe-data mode when a
 * wipe is requested. Starting registers a nested CheckClientStatusTask with no initial delay and a
 * five-minute period. Stopping stops every task in the service's default group. Each run forwards
 * to CheckClientStatus, which treats a failed status call as a skipped check.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Server.WebServices.StorageService.Client.ClientService;
using NLog;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class WipeService : Service, IWipeService
    {
        private static readonly TimeSpan ClientStateCheckPeriod = TimeSpan.FromMinutes(5);

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ITaskScheduler taskScheduler;
        private readonly IClientServiceClient clientServiceClient;
        private readonly IApplicationShutdownManager applicationShutdownManager;

        public WipeService(IClientServiceClient clientServiceClient, ITaskScheduler taskScheduler, IApplicationShutdownManager applicationShutdownManager)
        {
            Guard.NotNull(clientServiceClient, "clientServiceClient");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");

            this.clientServiceClient = clientServiceClient;
            this.taskScheduler = taskScheduler;
            this.applicationShutdownManager = applicationShutdownManager;
        }

        protected override void DoStart()
        {
            this.taskScheduler.AddTask(new CheckClientStatusTask(this), DefaultTaskGroupID, TimeSpan.Zero, ClientStateCheckPeriod);
        }

        protected override void DoStop()
        {
            // Stops by group rather than by a stored task handle, so any task this service adds to
            // DefaultTaskGroupID is stopped too.
            this.taskScheduler.StopTasksByGroup(DefaultTaskGroupID);
        }

        private void CheckClientStatus()
        {
            ClientStatus clientStatus;
            try
            {
                clientStatus = this.clientServiceClient.GetClientStatus();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. A failed call only skips this check, and
                // nothing else happens until the next run.
                Logger.Warn("Client status check failed: " + ex);
                return;
            }

            // Any status other than WipeRequested leaves the application running untouched.
            if (clientStatus == ClientStatus.WipeRequested)
            {
                Logger.Debug("Client status check requested wipe.");
                this.applicationShutdownManager.Restart(ApplicationRestartMode.WipeData);
            }
        }

        /// <summary>
        /// Nested so it can call the private CheckClientStatus. It holds no state beyond the owning
        /// service.
        /// </summary>
        private class CheckClientStatusTask : global::Sync.Desktop.Core.Common.Tasks.Impl.Task
        {
            private static readonly NLog.Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly WipeService service;

            public CheckClientStatusTask(WipeService service)
                : base(TaskLogger)
            {
                this.service = service;
            }

            protected override void DoWork()
            {
                this.service.CheckClientStatus();
            }
        }
    }
}
