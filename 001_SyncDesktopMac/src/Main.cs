/*
 * Starts and runs the macOS tray application. Main initialises AppKit, records the UI thread for
 * UIThreadHelper and enters the Cocoa run loop. AppDelegate.DidFinishLaunching then reads
 * settings, points NLog at the log folder, lowers process priority, builds the Unity container
 * (optionally extended from a file), schedules diagnostic reports, starts update monitoring, and
 * resolves and runs MacTrayApplication. WillTerminate tears down the container, notifier and
 * application that launch stored in fields, so it relies on launch having assigned them. The other
 * overrides answer AppKit about the dock menu, reopen requests and closing the last window.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Web.Util;

using AppKit;
using Foundation;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.Configuration;

using NLog;
using NLog.Targets;
using NLog.Config;

using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.StateMachine;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;
using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Desktop.Core.Thrift.Server;
using Sync.Desktop.Core.Thrift.Server.Impl;
using Sync.Desktop.Core.Thrift.Server.Impl.Configuration;
using Sync.Desktop.Mac.Impl;
using Sync.Desktop.Updater.Application.Core;
using Sync.Desktop.Updater.Application.Core.Impl;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Impl;
using Sync.Desktop.Updater.Helpers.Setup;
using Sync.Desktop.Updater.Helpers.Setup.Impl;
using Sync.Desktop.Updater.Helpers.TrayApplication;
using Sync.Desktop.Updater.Helpers.TrayApplication.Impl;
using Sync.Desktop.Mac.Common;

namespace Sync.Desktop.Mac
{
	class MainClass
	{
		/// <summary>
		/// UIThreadHelper must be initialised on this thread before NSApplication.Main starts the
		/// run loop, because later ExecuteAsyncOnUIThread calls post their work to the thread and
		/// context captured here.
		/// </summary>
		static void Main (string[] args)
		{
			NSApplication.Init ();
			using (var p = new NSAutoreleasePool ()) {
                UIThreadHelper.InitializeWithCurrentThreadAndContext();
				// Runs the Cocoa event loop for the life of the application, so the autorelease
				// pool around it spans the whole run.
				NSApplication.Main (args);
			}
		}
	}

	/// <summary>
	/// The UI delegate designated initializer. Logic executed
	/// when the UI has finished loading.
	/// </summary>
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
        /// <summary>
        /// Setting keys looked up through SettingsReader during launch.
        /// </summary>
        private const string LogFolderPathKey = "LogFolderPath";
        private const string UnityConfigFilePathKey = "UnityConfigFilePath";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// How long the state-change handler blocks waiting for a diagnostic report send before
        /// leaving it to finish in the background.
        /// </summary>
        private static readonly TimeSpan MaxDiagnosticReportSendWaitTime = TimeSpan.FromMinutes(1);

        private MacTrayApplication application;
        private IApplicationUpdateNotifier updateNotifier;
        private IUnityContainer container;

        public event EventHandler<AnotherInstanceOpenAttemptEventArgs> OnAnotherInstanceOpenAttempt;

        public NSMenu DockMenu { get; set; }

        /// <summary>
        /// Runs the whole startup sequence; any exception is logged as fatal, flushed and rethrown.
        /// </summary>
        public override void DidFinishLaunching(NSNotification notification)
        {
            try
            {
                // Looks settings up across the command line, environment variables and app config;
                // SettingsReader decides which source wins.
                var settingsReader = new SettingsReader(
                    new CommandLineSettingsSource(),
                    new Desktop.Core.Common.Settings.EnvironmentVariableSettingsSource(), 
                    new AppConfigSettingsSource());

                var logFolderPath = settingsReader.GetString(LogFolderPathKey);
                // Set before the first log call so that NLog layouts reading the logFolder entry
                // resolve it; an unset path is stored as an empty string, not null.
                GlobalDiagnosticsContext.Set("logFolder", logFolderPath ?? string.Empty);

                Logger.Debug("Preparing to start ...");

                try
                {
                    var process = Process.GetCurrentProcess();
                    // Only a process running at Normal priority is lowered, so any other priority
                    // it was started with is kept. A failure here is logged and startup continues.
                    if (process.PriorityClass == ProcessPriorityClass.Normal)
                    {
                        process.PriorityClass = ProcessPriorityClass.BelowNormal;
                        Logger.Debug("Set process priority to {0}", process.PriorityClass);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to lower priority of the process");
                }

                var containerFactory = new MacTrayApplicationUnityContainerFactory();
                container = containerFactory.GetContainer();

                // Applied after the code registrations, so entries in the file's unity section can
                // add to them or replace them.
                var unityConfigFilePath = settingsReader.GetString(UnityConfigFilePathKey);
                if (unityConfigFilePath != null)
                {
                    ConfigureUnityContainerFromFile(container, unityConfigFilePath);
                }

                //check if option key is pressed then generate diagnostic report
                if ((NSEvent.CurrentModifierFlags & NSEventModifierMask.AlternateKeyMask) != 0)
                {
                    // The Option key state is read once here, from the modifier flags at launch,
                    // so the key must be held while the app starts.
                    Logger.Info("Options key pressed. Diagnostic report generation will be scheduled");
                    ScheduleDiagnosticReportGeneration(
                        container,
                        DiagnosticReportRequestOriginator.IconKeyPressed);
                }


                // GetBool returns a nullable value, and only an explicit true schedules a report.
                // If both the Option key and this setting are on, two handlers are subscribed and
                // two reports are sent.
                var enableDiagnosticEnv = settingsReader.GetBool(ApplicationSettingsKeys.EnableDiagnosticKey);
                if (enableDiagnosticEnv != null && enableDiagnosticEnv.Value == true)
                {
                    Logger.Info("Diagnostic mode enabled. Diagnostic report will be generated on start.");
                    ScheduleDiagnosticReportGeneration(
                        container,
                        DiagnosticReportRequestOriginator.ApplicationStart);
                }

                // Resolved here so the update handler below can capture it.
                var shutdownManager = container.Resolve<IApplicationShutdownManager>();

                updateNotifier = container.Resolve<IApplicationUpdateNotifier>();
                // the request is handled on the main loop, once launching has ended and the tray listens for it
                updateNotifier.NotifyUserAboutPendingUpdateAndShutDown +=
                    delegate { UIThreadHelper.ExecuteAsyncOnUIThread(() => shutdownManager.Shutdown()); };
                // Monitoring starts only after the handler is attached, so a pending-update
                // notification raised straight away is not missed.
                updateNotifier.StartUpdateMonitoring();

                HttpEncoder.Current = HttpEncoder.Default;

                // Resolved last, once the container is fully configured.
                application = container.Resolve<MacTrayApplication>();
                application.Run(null);
            }
            catch (Exception e)
            {
                Logger.Fatal(e, "Exception on start");
                // Gives NLog up to 15 seconds to write the fatal entry before the exception is
                // rethrown.
                LogManager.Flush(TimeSpan.FromSeconds(15));
                throw;
            }
        }

        /// <summary>
        /// Stops update monitoring first so no shutdown request is queued during teardown, then
        /// disposes the container and calls OnShutdown on the application.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            updateNotifier.StopUpdateMonitoring();
            container.Dispose();
            application.OnShutdown();
        }

        public override NSMenu ApplicationDockMenu(NSApplication sender)
        {
            // Returns whatever menu was assigned to DockMenu; when it is null, AppKit adds no
            // extra items.
            return DockMenu;
        }


        /// <summary>
        /// Called when the running app is reactivated, for example from its Dock icon. Subscribers
        /// to OnAnotherInstanceOpenAttempt set ShouldHandleReopen on the shared event args, and
        /// that value is returned to AppKit.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            var eventArgs = new AnotherInstanceOpenAttemptEventArgs();
            this.RaiseEvent(OnAnotherInstanceOpenAttempt, eventArgs);

            Logger.Debug("Application should reopen {0}", eventArgs.ShouldHandleReopen);
            return eventArgs.ShouldHandleReopen;
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // Keeps the tray app running when no windows are open.
            return false;
        }

        private static void ConfigureUnityContainerFromFile(IUnityContainer container, string filePath)
        {
            // Opens the given file as a standalone configuration and applies its unity section to
            // the existing container. A file without that section yields a null section, so
            // Configure throws and the launch catch reports it as fatal.
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = filePath }, ConfigurationUserLevel.None);
            UnityConfigurationSection section = (UnityConfigurationSection)configuration.GetSection("unity");
            section.Configure(container);
        }

        /// <summary>
        /// Defers the report until the application has run. The handler runs on each StateChanged
        /// but acts only when the previous substate was SyncEnabled, so the first transition out of
        /// that substate sends it. It then unsubscribes itself, so each call sends at most one
        /// report.
        /// </summary>
        private static void ScheduleDiagnosticReportGeneration(IUnityContainer container,  DiagnosticReportRequestOriginator originator)
        {
            var healthReportingService = container.Resolve<IHealthReportingService>();

            var applicationService = container.Resolve<IApplicationService>();
            // Declared as null first so the lambda can refer to itself when it removes its
            // subscription.
            EventHandler<StateChangedEventArgs<ApplicationStateInfo>> handler = null;
            handler = (s, a) =>
            {
                //get out most of main loop to gather as much info as possible
                if (a.OldState.Substate == ApplicationSubstate.SyncEnabled)
                {
                    var task = healthReportingService.SendDiagnosticReportAsync(originator, System.Threading.CancellationToken.None);
                    try
                    {
                        // Blocks the thread that raises StateChanged for up to one minute. A fault
                        // within that time makes Wait throw, and the catch below logs it; after a
                        // timeout, the continuation logs any later fault instead.
                        if (!task.Wait(MaxDiagnosticReportSendWaitTime))
                        {
                            Logger.Info("Diagnostic report send wasn't finished for {0}. Send will be finished in background.", MaxDiagnosticReportSendWaitTime);

                            task.ContinueWith(x =>
                            {
                                Logger.Error(x.Exception, "Send diagnostic report failed");
                            }, TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Send diagnostic report failed");
                    }

                    // Runs only after the SyncEnabled transition; other state changes leave the
                    // handler attached.
                    applicationService.StateChanged -= handler;
                }
            };
            applicationService.StateChanged += handler;
        }
	}
}
