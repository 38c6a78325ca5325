/*
 * Coordinates a one-time shutdown or restart of the application, and leaves the actual exit to
 * subclasses through DoShutdown. Shutdown and Restart both run the BeforeShutdown hook first and
 * then try to claim a lock-guarded flag. Only the first caller to claim it goes on; every later
 * call returns false or Cancelled, because the flag is never cleared. A restart turns the
 * requested mode into extra command-line parameters, starts a new instance with them and then
 * shuts the current process down.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Impl
{
    public abstract class ApplicationShutdownManagerBase : IApplicationShutdownManager
    {
        private readonly IApplicationSettingsManager applicationSettingsManager;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly object lockObject = new object();
        /// <summary>
        /// Set once by TryBeginShutdown and never reset for the life of the instance, so it marks
        /// that a shutdown or restart has already been claimed.
        /// </summary>
        private bool isShutdownRequested;

        public ApplicationShutdownManagerBase(IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            this.applicationSettingsManager = applicationSettingsManager;
        }

        public bool IsShutdownRequested
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.isShutdownRequested;
                }
            }
        }

        /// <summary>
        /// BeforeShutdown runs before the flag check, so it fires on every call, including calls
        /// that then return false because a shutdown is already under way.
        /// </summary>
        public bool Shutdown()
        {
            this.BeforeShutdown();
            if (this.TryBeginShutdown())
            {
                Logger.Debug("Shutting down application.");
                this.DoShutdown();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null mode is passed on as the enum's default value through GetValueOrDefault. Because
        /// the argument is an ApplicationRestartMode, the call binds to the private DoRestart
        /// overload, which builds the parameters and returns Success.
        /// </summary>
        public ApplicationRestartResult Restart(ApplicationRestartMode? applicationRestartMode = null)
        {
            this.BeforeShutdown();
            if (this.TryBeginShutdown())
            {
                Logger.Debug("Restarting application: {0}.", applicationRestartMode);
                return this.DoRestart(applicationRestartMode.GetValueOrDefault());
            }

            return ApplicationRestartResult.Cancelled;
        }

        protected abstract void DoShutdown();

        protected virtual void BeforeShutdown()
        {
        }

        /// <summary>
        /// The new instance is started first and the current one is shut down second. The helper is
        /// passed waitCurrentProcessShutdownAfterStart as true together with the parameters built
        /// from the restart mode.
        /// </summary>
        protected virtual void DoRestart(IDictionary<string, string> additionalRestartParameters = null)
        {
            ApplicationRestartHelper.StartNewAppInstance(waitCurrentProcessShutdownAfterStart: true, additionalCommandLineArgs: additionalRestartParameters);
            this.DoShutdown();
        }

        /// <summary>
        /// Maps each mode to parameters for the new instance. ResetClient and EnableDiagnostic also
        /// pass the next recovery attempt number, which is the stored RecoveryAttempt plus one with
        /// a missing value counted as 0, so none gives 1 and 2 gives 3. Normal adds no parameters.
        /// An undefined mode throws ArgumentOutOfRangeException, and by then the shutdown flag is
        /// already set.
        /// </summary>
        private ApplicationRestartResult DoRestart(ApplicationRestartMode applicationRestartMode)
        {
            Dictionary<string, string> additionalRestartParameters = new Dictionary<string, string>();

            switch (applicationRestartMode)
            {
                case ApplicationRestartMode.Normal:
                    Logger.Info("Restarting application");
                    break;
                case ApplicationRestartMode.ResetClient:
                    int resetRecoveryAttempt = this.applicationSettingsManager.GetSettings().RecoveryAttempt.GetValueOrDefault() + 1;
                    additionalRestartParameters.Add(ApplicationSettingsKeys.ResetClientKey, "true");
                    additionalRestartParameters.Add(ApplicationSettingsKeys.RecoveryAttemptKey, resetRecoveryAttempt.ToString());
                    Logger.Info("Restarting application and schedule reset client data at the start: {0} attempt", resetRecoveryAttempt);
                    break;
                case ApplicationRestartMode.WipeData:
                    additionalRestartParameters.Add(ApplicationSettingsKeys.WipeDataKey, "true");
                    Logger.Info("Restarting application and schedule wipe data at the start");
                    break;
                case ApplicationRestartMode.EnableDiagnostic:
                    int diagnosticRecoveryAttempt = this.applicationSettingsManager.GetSettings().RecoveryAttempt.GetValueOrDefault() + 1;
                    additionalRestartParameters.Add(ApplicationSettingsKeys.EnableDiagnosticKey, "true");
                    additionalRestartParameters.Add(ApplicationSettingsKeys.RecoveryAttemptKey, diagnosticRecoveryAttempt.ToString());
                    Logger.Info("Restarting application in diagnostic mode: {0} attempt", diagnosticRecoveryAttempt);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("applicationRestartMode", applicationRestartMode, null);
            }

            // Passing a Dictionary selects the virtual IDictionary overload, so a subclass that
            // overrides it receives these parameters.
            this.DoRestart(additionalRestartParameters);
            return ApplicationRestartResult.Success;
        }

        /// <summary>
        /// Test-and-set under the lock, so two threads calling Shutdown or Restart at the same time
        /// cannot both go on.
        /// </summary>
        private bool TryBeginShutdown()
        {
            lock (this.lockObject)
            {
                if (this.isShutdownRequested)
                {
                    return false;
                }

                this.isShutdownRequested = true;
                return true;
            }
        }
    }
}
