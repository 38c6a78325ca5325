/*
 * Runs the Mac tray application from start to exit. Run builds the controller from the injected
 * factory and starts it, then watches network reachability and passes each reachable or
 * unreachable state to the connection state exchange. OnShutdown stops the application service on
 * a pool thread, waiting at most StopTimeout, and then lets the controller shut down. The
 * constructor registers a process-wide unhandled-exception handler. That handler logs the fault,
 * then either restarts in diagnostic mode while recovery attempts remain or hands the exception to
 * health reporting. It then flushes the logs and asks AppKit to terminate on the main thread.
 */
using System;
using System.Net;
using System.Threading;
using AppKit;
using Foundation;
using NLog;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Diagnostics;
using SystemConfiguration;
using Sync.Common.Contracts;

namespace Sync.Desktop.Mac
{
    public class MacTrayApplication
    {
        /// <summary>
        /// Upper bound on how long Stop waits for the application service. After this, shutdown
        /// goes on even if the service has not returned.
        /// </summary>
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(30);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IDesktopApplicationService applicationService;
        private readonly IHealthReportingService healthReportingService;
        private readonly INetworkConnectionStateExchange networkConnectionStateExchange;
        private readonly Func<MacTrayApplicationController> macTrayApplicationControllerFactory;

        private readonly IApplicationShutdownManager applicationShutdownManager;
        private readonly IApplicationSettingsManager applicationSettingsManager;

        /// <summary>
        /// Set by Run. OnShutdown and the terminate request in OnUnhandledException both use it, so
        /// Run is expected to have been called first.
        /// </summary>
        private MacTrayApplicationController applicationController;
        /// <summary>
        /// Read and written only under lockObject, so only the first Stop call does the work and
        /// later calls return at once.
        /// </summary>
        private bool isStopping;
        private readonly object lockObject = new object();

        public MacTrayApplication(
            IDesktopApplicationService applicationService, 
            IHealthReportingService healthReportingService,
            INetworkConnectionStateExchange networkConnectionStateExchange,
            Func<MacTrayApplicationController> macTrayApplicationControllerFactory,
            IApplicationShutdownManager applicationShutdownManager,
            IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(healthReportingService, "healthReportingService");
            Guard.NotNull(networkConnectionStateExchange, "networkConnectionStateExchange");
            Guard.NotNull(macTrayApplicationControllerFactory, "macTrayApplicationControllerFactory");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            this.healthReportingService = healthReportingService;
            this.applicationService = applicationService;
            this.networkConnectionStateExchange = networkConnectionStateExchange;
            this.macTrayApplicationControllerFactory = macTrayApplicationControllerFactory;

            this.applicationShutdownManager = applicationShutdownManager;
            this.applicationSettingsManager = applicationSettingsManager;

            // Subscribed in the constructor rather than in Run, so faults are handled from the
            // moment this object exists.
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        }

        public void Run(string[] args)
        {
            applicationController = macTrayApplicationControllerFactory();
            // The controller is started before network monitoring begins.
            applicationController.Run();
            SubscribeToNetworkStateChanges();
        }

        public void OnShutdown()
        {
            // Stop runs before the controller's own shutdown, so the service has stopped or timed
            // out first. An exception from either step is logged and not rethrown.
            try
            {
                Stop();
                applicationController.OnShutdown();
                Logger.Info("Application stopped.");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error on shutdown.");
            }
        }

        private void SubscribeToNetworkStateChanges()
        {
            // Reachability for the any-address pair tracks general network availability rather
            // than one particular host.
            var reachability = new NetworkReachability(IPAddress.Any, IPAddress.Any);
            reachability.SetNotification(flags =>
            {
                // Only the Reachable flag is tested. Other flags, such as connection-required, do
                // not affect the reported state.
                bool isReachable = (flags & NetworkReachabilityFlags.Reachable) != 0;
                networkConnectionStateExchange.SetConnectionState(isReachable);
            });

            // Schedule attaches the monitor to the run loop; without it the notification callback
            // is never invoked.
            reachability.Schedule();
        }

        private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            OnUnhandledException((Exception)e.ExceptionObject);
        }

        private void OnUnhandledException(Exception exception)
        {
            Logger.Fatal(exception, "Unhandled exception occurred.");
            // With auto-restart disabled, the exception goes straight to health reporting.
            // Otherwise a restart is tried first, and health reporting runs only when the attempt
            // limit is reached. If the restart throws, that failure is logged and the original
            // exception is not reported.
            bool disableAutoRestart = applicationSettingsManager.GetSettings().DisableAutoRestartInDiagnosticMode;
            if (disableAutoRestart)
            {
                healthReportingService.TryProcessUnhandledException(exception);
            }
            else
            {
                try
                {
                    if (!TryRestartInDiagnosticMode())
                    {
                        healthReportingService.TryProcessUnhandledException(exception);
                    }
                }
                catch (Exception e)
                {
                    Logger.Fatal(e, "Restart application in diagnostic mode failed.");
                }
            }

            // Waits up to one minute so the fatal entries reach their log targets before the
            // process ends.
            LogManager.Flush(TimeSpan.FromMinutes(1));
            // The exception can arrive on any thread, and AppKit calls must run on the main
            // thread, so Terminate is queued there.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                NSApplication.SharedApplication.Terminate(applicationController);
            });
        }

        private bool TryRestartInDiagnosticMode()
        {
            var settings = applicationSettingsManager.GetSettings();
            // A missing counter counts as 0. Example: RecoveryAttempt 2 and MaxRecoveryAttempts 3
            // give attempt 3, so the app restarts; RecoveryAttempt 3 gives attempt 4, so it is
            // refused. This method only reads the counter and never stores it.
            int attempt = (settings.RecoveryAttempt ?? 0) + 1;
            if (attempt <= settings.MaxRecoveryAttempts)
            {
                Logger.Info("Restart application in diagnostic mode. Attempt {0} from {1}.", attempt, settings.MaxRecoveryAttempts);
                applicationShutdownManager.Restart(ApplicationRestartMode.RestartFromUnhandledException);
                // True means a restart was requested. The caller still flushes the logs and
                // terminates afterwards.
                return true;
            }

            Logger.Info("Cannot restart application in diagnostic mode. Maximum allowed attempts ({0}) reached.", settings.MaxRecoveryAttempts);
            return false;
        }

        private void Stop()
        {
            // The lock covers only the flag check and set. The wait happens outside it, so a
            // concurrent second call returns immediately instead of blocking.
            lock (lockObject)
            {
                if (isStopping)
                {
                    return;
                }

                isStopping = true;
            }

            // The service stops on a pool thread so the caller can give up after StopTimeout. The
            // event is set whether Stop succeeded or threw.
            var stopped = new AutoResetEvent(false);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    applicationService.Stop();
                    Logger.Info("Application service stopped");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error while stopping");
                }

                stopped.Set();
            });
            // On timeout the pool thread is left running and shutdown continues.
            if (!stopped.WaitOne(StopTimeout))
            {
                Logger.Warn("Some services have not stopped after {0}ms. Exiting anyway", StopTimeout.TotalMilliseconds);
            }
        }
    }
}
