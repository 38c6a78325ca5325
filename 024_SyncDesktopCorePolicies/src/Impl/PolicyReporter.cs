/*
 * Pushes the effective policy to the metadata service whenever it has changed, keyed by the
 * current client ID. The policy manager's change event only sets an auto-reset event. A scheduled
 * task runs once per period and checks that event, so sending is decoupled from the change itself.
 * The event starts signalled, so the first task run after start sends a report. DoStart subscribes
 * to the event and schedules the task; DoStop unsubscribes and stops the task group. A failed send
 * signals the event again so that a later run retries.
 */
namespace Sync.Desktop.Core.Policies.Impl
{
    using System;
    using System.Threading;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Policies;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Common.ServiceClients.Metadata;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Services.Impl;
    using Sync.Desktop.Core.Common.Tasks;
    using Sync.Desktop.Core.Common.Tasks.Impl;
    using Sync.Desktop.Core.Configuration;

    public class PolicyReporter : Service, IPolicyReporter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used for both timing arguments passed to AddTask in DoStart.
        /// </summary>
        private static readonly TimeSpan PolicyReportPeriod = TimeSpan.FromMinutes(1);
        
        private readonly IPolicyManager policyManager;
        private readonly IMetadataServiceClient metadataServiceClient;
        private readonly IConfigurationManager configurationManager;
        private readonly ITaskScheduler taskScheduler;
        /// <summary>
        /// Signalled means a report is pending. It starts signalled so the first run reports, and
        /// it resets itself when a wait consumes it.
        /// </summary>
        private readonly AutoResetEvent policyReportNeededEvent = new AutoResetEvent(initialState: true);

        public PolicyReporter(
            IPolicyManager policyManager, 
            IMetadataServiceClient metadataServiceClient, 
            IConfigurationManager configurationManager,
            ITaskScheduler taskScheduler)
        {
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(taskScheduler, "taskScheduler");

            this.policyManager = policyManager;
            this.metadataServiceClient = metadataServiceClient;
            this.configurationManager = configurationManager;
            this.taskScheduler = taskScheduler;
        }

        public System.Threading.Tasks.Task SendEffectivePolicyReport()
        {
            Logger.Info("Sending effective policy report.");
            // Returns the service call's task without awaiting it, so the caller decides whether
            // to block, as SendEffectivePolicyReportIfNeeded does.
            return this.metadataServiceClient.UpdateEffectiveClientPolicyAsync(
                this.configurationManager.CurrentConfiguration.Client.ClientID.ToString(),
                this.policyManager.GetPolicy(PolicyType.Effective));
        }

        protected override void DoStart()
        {
            this.policyManager.EffectivePolicyChanged += this.OnEffectivePolicyChanged;

            // add a scheduled task to send effective policy reports
            this.taskScheduler.AddTask(
                new PolicyReporterTask(this),
                this.DefaultTaskGroupID,
                PolicyReportPeriod,
                PolicyReportPeriod,
                null);
        }

        protected override void DoStop()
        {
            this.policyManager.EffectivePolicyChanged -= this.OnEffectivePolicyChanged;

            // Stops the tasks in the service's default group, which includes the report task added
            // in DoStart.
            this.taskScheduler.StopTasksByGroup(this.DefaultTaskGroupID);
        }

        private static bool IsFileSyncRule(PolicyRule rule)
        {
            var folderRule = rule as FolderPolicyRule;

            return folderRule != null
                   && folderRule.RelativePath == TopLevelFoldersName.FileSync.GetStringValue(); 
        }

        private void SendEffectivePolicyReportIfNeeded()
        {
            // A zero-timeout wait checks without blocking and clears the signal on success.
            // Further runs then skip until another change or a failure sets it again.
            if (!this.policyReportNeededEvent.WaitOne(TimeSpan.Zero)) 
            {
                return;
            }

            try
            {
                this.SendEffectivePolicyReport().Await();
            }
            catch
            {
                // Puts the pending flag back so the next scheduled run tries again; the exception
                // still reaches the task.
                this.policyReportNeededEvent.Set();
                
                throw;
            }
        }

        private void OnEffectivePolicyChanged(object sender, PolicyChangedEventArgs policyChangedEventArgs)
        {
            // Only marks a report as pending. Several changes between two task runs therefore
            // produce a single report.
            this.policyReportNeededEvent.Set();
        }

        /// <summary>
        /// Scheduled unit of work that forwards each run to the owning reporter's conditional send.
        /// </summary>
        private class PolicyReporterTask : Task
        {
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly PolicyReporter owner;

            public PolicyReporterTask(PolicyReporter owner) : base(TaskLogger)
            {
                this.owner = owner;
            }

            protected override void DoWork()
            {
                this.owner.SendEffectivePolicyReportIfNeeded();
            }
        }
    }
}
