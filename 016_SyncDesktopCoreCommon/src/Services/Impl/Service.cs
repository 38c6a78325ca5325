/*
 * Exception for a sync folder whose file-system permissions are not valid for a mapping; both
 * constructors require a folder path and store it in FolderPath for callers to report.
 */
using System;
using Sync.Common.Utils.Extensions;
using NLog;


namespace Sync.Desktop.Core.Common.Services.Impl
{
    public abstract class Service : IService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Volatile so the Can* properties and Status, which read it without Lock, see the latest
        /// write from a command running on another thread.
        /// </summary>
        private volatile ServiceStatus status;

        /// <summary>
        /// Protected so subclasses can serialize their own state with the lifecycle commands, which
        /// all hold this lock while their hook runs.
        /// </summary>
        protected readonly object Lock = new object();

        protected Service()
        {
            // A fresh GUID per instance, fixed for the service's lifetime.
            DefaultTaskGroupID = Guid.NewGuid();
        }

        public bool CanResume
        {
            get { return status.IsOneOf(ServiceStatus.Suspending, ServiceStatus.Suspended); }
        }

        public bool CanStart
        {
            get { return status == ServiceStatus.Created; }
        }

        public bool CanStop
        {
            get
            {
                return
                    status.IsOneOf(ServiceStatus.Starting,
                        ServiceStatus.Running,
                        ServiceStatus.Suspending,
                        ServiceStatus.Suspended,
                        ServiceStatus.Resuming);
            }
        }

        public bool CanSuspend
        {
            get { return status.IsOneOf(ServiceStatus.Starting, ServiceStatus.Running); }
        }

        public virtual string DisplayName
        {
            get { return GetType().Name; }
        }

        public ServiceStatus Status
        {
            get { return status; }
        }

        protected Guid DefaultTaskGroupID { get; private set; }

        #region Methods

        public void Resume()
        {
            // The lock makes check-and-run atomic, so two concurrent calls cannot both pass
            // CheckStatus; the second sees the new status and throws.
            lock (Lock)
            {
                CheckStatus(ServiceStatus.Suspended);

                Logger.Info("Service '{0}' resuming.", DisplayName);

                ExecuteCommand(DoResume, ServiceStatus.Resuming, ServiceStatus.Running);

                Logger.Info("Service '{0}' resumed.", DisplayName);
            }
        }

        public void Start()
        {
            lock (Lock)
            {
                CheckStatus(ServiceStatus.Created);

                Logger.Info("Service '{0}' starting.", DisplayName);

                ExecuteCommand(DoStart, ServiceStatus.Starting, ServiceStatus.Running);

                Logger.Info("Service '{0}' started.", DisplayName);
            }
        }

        public void Stop()
        {
            lock (Lock)
            {
                // Only Running or Suspended are accepted here; a call while Starting, Suspending
                // or Resuming throws.
                CheckStatus(ServiceStatus.Running, ServiceStatus.Suspended);

                Logger.Info("Service '{0}' stopping.", DisplayName);

                ExecuteCommand(DoStop, ServiceStatus.Stopping, ServiceStatus.Stopped);

                Logger.Info("Service '{0}' stopped.", DisplayName);
            }
        }

        public void Suspend()
        {
            lock (Lock)
            {
                CheckStatus(ServiceStatus.Running);

                Logger.Info("Service '{0}' suspending.", DisplayName);

                ExecuteCommand(DoSuspend, ServiceStatus.Suspending, ServiceStatus.Suspended);

                Logger.Info("Service '{0}' suspended.", DisplayName);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException naming the current status when it is not one of values;
        /// with no values passed every status fails.
        /// </summary>
        protected void CheckStatus(params ServiceStatus[] values)
        {
            if (!status.IsOneOf(values))
            {
                throw new InvalidOperationException(
                    $"Service is not in appropriate state to execute command. (ServiceStatus='{status}')");
            }
        }

        protected virtual void DoResume()
        {
        }

        protected virtual void DoStart()
        {
        }

        protected virtual void DoStop()
        {
        }

        protected virtual void DoSuspend()
        {
        }

        /// <summary>
        /// The in-progress status is visible to readers before the hook runs. If the hook throws,
        /// status becomes Failed and the exception is rethrown unchanged, so the caller sees the
        /// original error and the service can no longer accept any command.
        /// </summary>
        private void ExecuteCommand(Action command, ServiceStatus initialStatus, ServiceStatus finalStatus)
        {
            status = initialStatus;

            try
            {
                command();
                status = finalStatus;
            }
            catch
            {
                status = ServiceStatus.Failed;
                throw;
            }
        }

        #endregion
    }
}
