/*
 * Runs the macOS status-bar front end of the sync client. The constructor builds the status menu,
 * and Run then creates the status item, hooks application, shutdown and dock events, and starts
 * the application service on a background thread. Service state changes are moved onto the UI
 * thread, where handlers show the login, setup-tour, settings and folder-policy windows and enable
 * or hide menu items. Once the application has started, two scheduled tasks in one task group keep
 * the display current: one redraws the icon and transfer progress every half second on the UI
 * thread, and the other polls sync progress every three seconds off it. The two tasks hand data to
 * each other through the syncProgress field, and OnShutdown unhooks the events and cancels both
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.StateMachine;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Common.UI.SelfDiagnostic;
using Sync.Desktop.Common.UI.SyncStatusDisplay;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Resources;
using Path = Sync.Common.Entities.FileSystem.Path;
using Sync.Desktop.Mac.Setup;

namespace Sync.Desktop.Mac
{
    /// <summary>
    /// Main application class that controls everything.
    /// </summary>
    public partial class MacTrayApplicationController : NSMenuDelegate
    {
        /// <summary>
        /// Used both as the first delay and as the repeat interval of UpdateSyncStatusTask, so
        /// progress is first fetched three seconds after OnApplicationStarted and then every three
        /// seconds.
        /// </summary>
        private static readonly TimeSpan StatusUpdatePeriod = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Passed as the count to GetFileTransferHistoryItemDetails each time the recently synced
        /// submenu opens.
        /// </summary>
        private const int MaxRecentlySyncedFiles = 10;
        /// <summary>
        /// A new ID for each controller, so CancelTasksByGroup in OnShutdown cancels only the two
        /// tasks that OnApplicationStarted scheduled with it.
        /// </summary>
        private readonly Guid taskGroupID = Guid.NewGuid();

        /// <summary>
        /// Instance of Logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IDesktopApplicationService applicationService;
        private readonly IPolicyManager policyManager;
        private readonly IApplicationSettingsManager applicationSettingsManager;
        private readonly IDialogManager dialogManager;
        private readonly IConfigurationManager configurationManager;
        private readonly IMacApplicationShutdownManager applicationShutdownManager;
        /// <summary>
        /// The same menu object becomes the status item's menu and the dock menu in Run, so a
        /// change made here shows in both.
        /// </summary>
        private readonly NSMenu statusBarMenu;
        /// <summary>
        /// The download and upload info items are created once and then inserted into or removed
        /// from the top of the menu by UpdateFileTransferProgressMessages; the matching *Added
        /// flags record whether each one is currently in the menu.
        /// </summary>
        private readonly NSMenuItem downloadInfoMenuItem;
        private readonly NSMenuItem uploadInfoMenuItem;
        /// <summary>
        /// The separator below the progress items is kept hidden and out of the menu until a
        /// progress message is visible.
        /// </summary>
        private readonly NSMenuItem progressMenuItemsSeparator;
        private readonly ITaskScheduler taskScheduler;
        private readonly IViewControllerLocator viewControllerLocator;
        private readonly IWindowControllerLocator windowControllerLocator;
        /// <summary>
        /// The state snapshot read by UpdateTrayIcon, OnPauseResumeClick and OpenSyncFolder; Run
        /// takes the first one from the service, so these members expect Run to have executed.
        /// </summary>
        private ApplicationStateInfo applicationStateInfo;
        private NSStatusItem statusBarItem;
        /// <summary>
        /// Filled when the recently synced submenu opens and set to null again whenever the main
        /// menu opens.
        /// </summary>
        private FileTransferHistoryItemDetails[] fileTransferHistory;
        private NSImage[] inProcessIconList;
        private NSImage syncedIcon;
        private NSImage offlineIcon;
        private NSImage pausedIcon;
        private NSImage downloadIcon;
        private NSImage uploadIcon;
        /// <summary>
        /// The index of the frame last returned by GetNextInProcessIcon; it starts at 0.
        /// </summary>
        private int inProcessIconIndex;
        private NSMenuItem recentlySyncedFilesMenuItem;
        private NSMenuItem pauseResumeMenuItem;
        private NSMenuItem showSettingsWindowItem;
        private NSMenuItem openSyncFolderItem;
        private NSMenuItem launchWebItem;
        private NSUserNotificationCenter notificationCenter;
        /// <summary>
        /// Written on the scheduler thread by UpdateSyncStatus; it lets exactly one more progress
        /// fetch happen on the first poll after syncing stops.
        /// </summary>
        private volatile bool wasSyncing;
        /// <summary>
        /// Set while the modal policy window is open, so that a second review request arriving
        /// meanwhile does not open another window.
        /// </summary>
        private volatile bool isPolicyApproveWindowShown;
        /// <summary>
        /// Written off the UI thread by UpdateSyncStatus and read on the UI thread by
        /// UpdateFileTransferProgressMessages; it is null until the first fetch, and
        /// SyncProgress.Default is used in its place.
        /// </summary>
        private SyncProgress syncProgress;
        private bool downloadInfoMenuItemAdded;
        /// <summary>
        /// Makes EnsureFolderSyncPolicyNotificationsFollowed subscribe to PolicyReviewNeeded only
        /// once; OnSetupTourClosed also checks it before showing a deferred review.
        /// </summary>
        private bool isPolicyNotificationSubsribed;
        private bool uploadInfoMenuItemAdded;
        private bool progressMenuItemsSeparatorAdded;
        /// <summary>
        /// Non-null while the login window is open; together with the setup-tour controller it
        /// drives AreSetupTourWindowsShown.
        /// </summary>
        private UnifiedLoginWindowController loginWindowController;
        private SettingsViewController settingsViewController;
        private InitialSetupViewContainerWindowController initialSetupViewContainerWindowController;
        private TopLevelFolderSyncPolicyWindowController folderPolicyAcceptWindowController;
        private AppDelegate appDelegate;

        public MacTrayApplicationController(
            IDesktopApplicationService applicationService,
            IApplicationSettingsManager applicationSettingsManager,
            IDialogManager dialogManager,
            ITaskScheduler taskScheduler,
            IPolicyManager policyManager,
            IConfigurationManager configurationManager,
            IMacApplicationShutdownManager applicationShutdownManager,
            IViewControllerLocator viewControllerLocator,
            IWindowControllerLocator windowControllerLocator)
        {
            // The constructor builds the menu but creates no status item, so Run has to be called
            // afterwards before anything becomes visible.
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(policyManager, "policyManager");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(applicationShutdownManager, "applicationShutdownManager");
            Guard.NotNull(viewControllerLocator, "viewControllerLocator");
            Guard.NotNull(windowControllerLocator, "windowControllerLocator");

            this.applicationService = applicationService;
            this.applicationSettingsManager = applicationSettingsManager;
            this.dialogManager = dialogManager;
            this.taskScheduler = taskScheduler;
            this.policyManager = policyManager;
            this.configurationManager = configurationManager;
            this.applicationShutdownManager = applicationShutdownManager;
            this.viewControllerLocator = viewControllerLocator;
            this.windowControllerLocator = windowControllerLocator;

            // The controller is the delegate both of this menu and of the recently synced submenu,
            // so MenuWillOpen receives both and tells them apart by reference.
            statusBarMenu = new NSMenu { Delegate = this, MenuChangedMessagesEnabled = true };
            uploadInfoMenuItem = new NSMenuItem();
            downloadInfoMenuItem = new NSMenuItem();
            progressMenuItemsSeparator = NSMenuItem.SeparatorItem;
            progressMenuItemsSeparator.Hidden = true;

            // Each selector string has to match an [Export] name on a method below, and Target =
            // this sends the click to this controller.
            openSyncFolderItem = new NSMenuItem(
                string.Format("Open {0} folder", CommonResources.SyncFolderName), 
                new ObjCRuntime.Selector("observeSyncFolderButtonClicked"), 
                string.Empty) { Target = this };
            statusBarMenu.AddItem(openSyncFolderItem);

            launchWebItem = new NSMenuItem(
                string.Format("Launch {0} Web", CommonResources.ApplicationDisplayName), 
                new ObjCRuntime.Selector("observeLaunchWebButtonClicked"),
                string.Empty) { Target = this };
            statusBarMenu.AddItem(launchWebItem);

            // This item has no action of its own; MenuWillOpen rebuilds its submenu each time it
            // opens.
            recentlySyncedFilesMenuItem = new NSMenuItem("Recently synced files");
            recentlySyncedFilesMenuItem.Submenu = new NSMenu { Delegate = this };
            statusBarMenu.AddItem(recentlySyncedFilesMenuItem);

            pauseResumeMenuItem = new NSMenuItem(
                "Pause syncing", 
                new ObjCRuntime.Selector("observePauseResumeButtonClicked"),
                string.Empty) { Target = this };
            // The Pause item starts disabled, and with AutoEnablesItems turned off the value set
            // here stays until code changes it.
            pauseResumeMenuItem.Enabled = false;
            statusBarMenu.AddItem(pauseResumeMenuItem);

            showSettingsWindowItem = new NSMenuItem(
                "Settings",
                new ObjCRuntime.Selector("observeSettingsButtonClicked"), 
                string.Empty) { Target = this };
            // The Settings item also starts disabled; ShowSettingView turns it back on when its
            // window closes.
            showSettingsWindowItem.Enabled = false;

            statusBarMenu.AddItem(NSMenuItem.SeparatorItem);
            statusBarMenu.AddItem(showSettingsWindowItem);
            statusBarMenu.AddItem(NSMenuItem.SeparatorItem);

            statusBarMenu.AddItem(new NSMenuItem(
                "Exit", 
                new ObjCRuntime.Selector("observeExitButtonClicked"), 
                string.Empty) { Target = this });

            Logger.Info("Preparing progress icons");
            // With automatic enabling off, AppKit does not validate items against their targets,
            // so the Enabled values set by this class are the ones shown.
            statusBarMenu.AutoEnablesItems = false;
            // Four animation frames that UpdateTrayIcon cycles through while updating or syncing.
            inProcessIconList = new[]
                                {
                                    TrayCommonResources.InProcessIcon1,
                                    TrayCommonResources.InProcessIcon2,
                                    TrayCommonResources.InProcessIcon3,
                                    TrayCommonResources.InProcessIcon4
                                };

            Logger.Info("Preparing status icons");
            syncedIcon = TrayCommonResources.SyncedIcon;
            pausedIcon = TrayCommonResources.PausedIcon;
            offlineIcon = TrayCommonResources.OfflineIcon;
            downloadIcon = TrayCommonResources.DownloadIcon;
            uploadIcon = TrayCommonResources.UploadIcon;

            Logger.Info("Icons updated");
            // The open-folder and web items stay disabled until OnApplicationStarted enables them.
            SetMenuItemsStatus(false);
        }

        private bool AreSetupTourWindowsShown
        {
            get
            {
                // The check is true while either the login window controller or the setup-tour
                // controller is held; other code uses it to route setup steps into the tour and to
                // hold back the policy window.
                UIThreadHelper.EnsureRunningOnUIThread();
                return loginWindowController != null || initialSetupViewContainerWindowController != null;
            }
        }

        /// <summary>
        /// Runs the mac tray application.
        /// </summary>
        public void Run()
        {
            // The version and then every environment variable are logged at Info level before any
            // other start-up work.
            Logger.Info("Starting application {0}.", applicationService.VersionWithBuildConfiguration);

            foreach(System.Collections.DictionaryEntry e in System.Environment.GetEnvironmentVariables()) {
                Logger.Info("Env variable {0}={1}", e.Key, e.Value);
            }

            // Single-instance mode counts as on when the setting is unset. The check counts
            // running applications whose bundle identifier is "com." followed by the application
            // name; more than one means this process is a later copy, and it shuts down before
            // creating any UI.
            var enableSingleInstanceMode = applicationSettingsManager.GetSettings().EnableSingleInstanceMode.GetValueOrDefault(true);
            if (enableSingleInstanceMode &&
                NSRunningApplication.GetRunningApplications("com." + CommonResources.ApplicationName).Count() > 1)
            {
                Logger.Info("Application is already running.");
                applicationShutdownManager.Shutdown();
                return;
            }
                              
            // The status item has a fixed length of 20 points and starts on the first progress
            // frame. It stays disabled until OnApplicationStarted or
            // OnCannotVerifyStoredCredentials enables it.
            statusBarItem = NSStatusBar.SystemStatusBar.CreateStatusItem(20);
            statusBarItem.Image = TrayCommonResources.InProcessIcon1;
            statusBarItem.HighlightMode = true;
            statusBarItem.Menu = statusBarMenu;
            statusBarItem.Enabled = false;

            // The cast expects the shared application delegate to be AppDelegate. The status menu
            // doubles as the dock menu, and reopen attempts go to OnSecondInstanceStartAttempt.
            appDelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
            appDelegate.DockMenu = statusBarMenu;
            appDelegate.OnAnotherInstanceOpenAttempt += OnSecondInstanceStartAttempt;

            notificationCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
            // Returning true lets notifications appear even while the application is frontmost.
            notificationCenter.ShouldPresentNotification = (center, notification) => true;

            // The accessory policy means the app has no Dock icon and no main menu bar of its own,
            // so the status menu is its main UI.
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Accessory;

            // These handlers are attached before the service is started, so state changes raised
            // during Start reach them; the current state is copied right after.
            applicationService.StateChanged += OnApplicationStateChanged;
            applicationService.SelfDiagnosticCompleted += OnSelfDiagnosticCompleted;

            applicationStateInfo = applicationService.StateInfo;
            applicationShutdownManager.ApplicationCloseRequested += OnApplicationShutdownManagerCloseRequest;

            // Initialize and Start block, so they run on a background thread and Run returns at
            // once to the AppKit run loop.
            UIThreadHelper.ExecuteAsyncOnNonUIThread(StartApplicationService);
        }

        public void StartApplicationService()
        {
            // This method has to run off the UI thread. The autorelease pool releases Objective-C
            // objects created on this background thread once start-up ends.
            UIThreadHelper.EnsureRunningOnNonUIThread();

            using (new NSAutoreleasePool())
            {
                try
                {
                    applicationService.Initialize();
                    applicationService.Start();
                }
                catch (StopException e)
                {
                    // A StopException ends start-up quietly and is logged only when debug logging
                    // is on.
                    if(Logger.IsDebugEnabled)
                    {
                        Logger.Debug(e, "StopException occurred while starting up.");
                    }
                }
                catch (InvalidSyncFolderPathException)
                {
                    // When the sync folder cannot be created, or its permissions do not allow
                    // writing, a critical dialog with only OK is shown and the application is shut
                    // down.
                    this.dialogManager.ShowDialog(
                        "Unable to create sync folder because root folder is unavailable",
                        DialogType.Critical,
                        null,
                        ButtonTypes.Ok,
                        enabledButtons: ButtonTypes.Ok);

                    this.applicationShutdownManager.Shutdown();
                }
                catch (InvalidMappingFileSystemPermissionsException)
                {
                    this.dialogManager.ShowDialog(
                        "Permissions for sync folder are invalid. You are not allowed to create files or folders in it",
                        DialogType.Critical,
                        null,
                        ButtonTypes.Ok,
                        enabledButtons: ButtonTypes.Ok);

                    this.applicationShutdownManager.Shutdown();
                }
                catch (Core.Items.ItemManagerLoadSequenceFailedException e)
                {
                    // If diagnostics are on and auto recovery is not explicitly disabled (null
                    // counts as allowed), a restart with client reset is tried. When that restart
                    // is requested the exception is swallowed; otherwise it is rethrown.
                    Logger.Warn(e, "ItemManager loading sequence failed");

                    var settings = applicationSettingsManager.GetSettings();

                    if (settings.EnableDiagnostic && (settings.DisableAutoRecovery != true) 
                        && TryRestartAndResetClient())
                    {
                        return;
                    }

                    throw;
                }
                catch (Exception e)
                {
                    // Any other exception is logged as fatal and rethrown on the background
                    // thread.
                    Logger.Fatal(e, "Unhandled exception occurred.");
                    throw;
                }
            }
        }

        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {
            // This delegate callback is overridden only to do nothing.
            return;
        }

        public void OnShutdown()
        {
            try
            {
                // Removes the four handlers that Run attached and cancels both scheduled tasks.
                // Any exception is logged so that shutdown carries on.
                applicationShutdownManager.ApplicationCloseRequested -= OnApplicationShutdownManagerCloseRequest;
                applicationService.StateChanged -= OnApplicationStateChanged;
                applicationService.SelfDiagnosticCompleted -= OnSelfDiagnosticCompleted;

                // appDelegate stays null when Run returned early as a second instance.
                if (appDelegate != null)
                {
                    appDelegate.OnAnotherInstanceOpenAttempt -= OnSecondInstanceStartAttempt;
                }

                taskScheduler.CancelTasksByGroup(taskGroupID);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error while closing form.");
            }
        }

        public override void MenuWillOpen(NSMenu menu)
        {
            // This callback fires for both the main menu and the submenu. While a modal window is
            // open, tracking of the main menu is cancelled so it does not show over the modal
            // window.
            if (menu == statusBarMenu && NSApplication.SharedApplication.ModalWindow != null)
            {
//try preventing menu to show when modal window is opened
                menu.CancelTracking();
                return;
            }

            if (menu == recentlySyncedFilesMenuItem.Submenu)
            {
                try
                {
                    // History is fetched again on every open and the submenu is rebuilt from
                    // scratch. An error is logged and leaves whatever items were already added.
                    fileTransferHistory = applicationService.GetFileTransferHistoryItemDetails(MaxRecentlySyncedFiles).ToArray();

                    recentlySyncedFilesMenuItem.Submenu.RemoveAllItems();

                    foreach (var item in fileTransferHistory)
                    {
                        var menuItem = new NSMenuItem(item.FileLocalPath.Name);
                        // Downloads get the download icon, and every other transfer type gets the
                        // upload icon.
                        if (item.Item.TransferType == Sync.Desktop.Core.Application.Entities.FileTransferType.Download)
                        {
                            menuItem.Image = downloadIcon;
                        }
                        else
                        {
                            menuItem.Image = uploadIcon;
                        }                        

                        // Only files that still exist get an action. Their full local path is kept
                        // in ToolTip, which OnRecentlySyncedFilesDropDownItemClick reads back to
                        // know what to open; missing files are shown disabled.
                        if (item.FileExists)
                        {
                            menuItem.ToolTip = item.FileLocalPath.ToString();
                            // The trailing colon in the selector makes AppKit pass the clicked
                            // item as the sender.
                            menuItem.Action = new ObjCRuntime.Selector("observeRecentlySyncedFileButtonClicked:");
                            menuItem.Target = this;
                        }
                        else
                        {
                            menuItem.Enabled = false;
                        }

                        recentlySyncedFilesMenuItem.Submenu.AddItem(menuItem);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error in OnRecentlySyncedFilesDropDownOpening method.");
                }
            }
            else
            {   
                // Tray menu was opened                
                fileTransferHistory = null;

                // When the main menu opens, the submenu entry is enabled only if there is any
                // history; its items are built only when the submenu itself opens.
                if (applicationService.HasFileTransferHistory)
                {
                    recentlySyncedFilesMenuItem.Enabled = true;
                }
                else
                {
                    recentlySyncedFilesMenuItem.Enabled = false;
                    recentlySyncedFilesMenuItem.Submenu.RemoveAllItems();
                }
            }
        }

        private void OnSelfDiagnosticCompleted(object sender, SelfDiagnosticCompletedEventArgs e)
        {
            // A notification is shown only when the diagnostic fixed at least one issue.
            if (e.FixedIssues.Count > 0)
            {
                var notification = new SelfDiagnosticCompletedNotification(e.FixedIssues);
                this.ShowUserNotification(SelfDiagnosticNotificationMessages.GetMessage(notification));
            }
        }
        private bool TryRestartAndResetClient()
        {
            var settings = applicationSettingsManager.GetSettings();

            // A null RecoveryAttempt counts as 0, so the first try is attempt 1. For example, with
            // MaxRecoveryAttempts 3 and a stored attempt of 2, attempt 3 is allowed; with a stored
            // 3, attempt 4 exceeds the limit, false is returned, and the caller rethrows.
            var attempt = (settings.RecoveryAttempt ?? 0) + 1;
            if (attempt <= settings.MaxRecoveryAttempts)
            {
                Logger.Info("Restart application and reset client. Attempt {0} from {1}.", attempt, settings.MaxRecoveryAttempts);
                // Returning true after the restart request makes StartApplicationService return
                // instead of rethrowing.
                applicationShutdownManager.Restart(ApplicationRestartMode.ResetClient);

                return true;
            }
            else
            {
                Logger.Info("Cannot restart application and reset client. Maximum allowed attempts ({0}) reached.",
                    settings.MaxRecoveryAttempts);
                return false;
            }

        }

        private void OnApplicationShutdownManagerCloseRequest(object sender, EventArgs e)
        {
            // A close request may arrive on any thread, so the work is posted to the UI thread.
            // StopModal ends a running modal session first, then every window is closed before the
            // application terminates.
            UIThreadHelper.ExecuteAsyncOnUIThread(() =>
            {
                NSApplication.SharedApplication.StopModal();
                Logger.Info("Closing all open windows before shutdown...");

                foreach (var window in NSApplication.SharedApplication.Windows)
                {
                    window.Close();
                }

                NSApplication.SharedApplication.Terminate(this);
            });
        }

        private void OnSecondInstanceStartAttempt(object sender, AnotherInstanceOpenAttemptEventArgs args)
        {
            // When the stored InstanceID is empty, the sync folder is opened off the UI thread and
            // the delegate is told not to handle the reopen itself; OpenSyncFolder does nothing
            // unless the state is Running. Otherwise the delegate handles the reopen.
            if(string.IsNullOrEmpty(applicationSettingsManager.GetSettings().InstanceID))
            {
                UIThreadHelper.ExecuteAsyncOnNonUIThread(OpenSyncFolder);

                args.ShouldHandleReopen = false;
            }
            else
            {
                Logger.Debug("Setting that application should reopen to args");
                args.ShouldHandleReopen = true;
            }
        }

        private void OnApplicationStateChanged(object sender, StateChangedEventArgs<ApplicationStateInfo> e)
        {
            // The event can arrive on a service thread, so the handling is posted to the UI thread
            // with both the old and the new state.
            UIThreadHelper.ExecuteAsyncOnUIThread(() => HandleApplicationStateChange(e.OldState, e.NewState));
        }

        private void EnsureFolderSyncPolicyNotificationsFollowed()
        {
            // A review already pending is queued right away and later ones arrive through
            // PolicyReviewNeeded. Queuing rather than calling directly lets the current UI-thread
            // work finish first, and the flag makes repeated calls do nothing.
            UIThreadHelper.EnsureRunningOnUIThread();

            if (isPolicyNotificationSubsribed)
            {
                return;
            }

            if (policyManager.NeedPolicyReview)
            {
                Logger.Info("Detected that policy acceptance is needed");
                UIThreadHelper.ExecuteAsyncOnUIThread(ProcessFolderSyncPolicyUpdate);
            }

            policyManager.PolicyReviewNeeded += OnPolicyReviewNeeded;

            isPolicyNotificationSubsribed = true;
        }
            
        private void OnWaitingForClientCategory()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // This acts only while the login window is open. Employee users get the personal
            // category set without any tour, so their login window stays open; every other user
            // gets the tour starting at the client category step.
            if(loginWindowController != null)
            {
                if (configurationManager.CurrentUserType.HasValue &&
                    configurationManager.CurrentUserType == Sync.Common.Entities.Contacts.ContactType.Employee)
                {
                    applicationService.SetClientCategory(Sync.Common.Entities.ClientCategory.Personal, false);
                }
                else
                {
                    ShowSetupTour(SetupStep.ClientCategory);    
                }
            }
        }

        private void ShowSetupTour(SetupStep initialStep)
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The tour controller replaces the login controller, so AreSetupTourWindowsShown stays
            // true. loginWindowController is expected to be set here, because the login window is
            // closed through it.
            initialSetupViewContainerWindowController = windowControllerLocator.GetWindowController<InitialSetupViewContainerWindowController>();
            initialSetupViewContainerWindowController.InitializeFirstStep(initialStep);

            loginWindowController.CloseLoginWindow();
            loginWindowController = null;

            initialSetupViewContainerWindowController.SkipSetupStepsRequested += OnSkipSetupStepsRequested;

            // When the tour asks to open the sync folder, the folder is opened off the UI thread,
            // the tour controller is cleared, and OnSetupTourClosed is posted so that a deferred
            // policy review can run.
            initialSetupViewContainerWindowController.OpenSyncFolderRequested += delegate
            {
                UIThreadHelper.ExecuteAsyncOnNonUIThread(() =>
                    {
                        OpenSyncFolder();
                        initialSetupViewContainerWindowController = null;
                        UIThreadHelper.ExecuteAsyncOnUIThread(OnSetupTourClosed);
                    });
            };

            // The modal loop is started from a posted call, so this handler returns before the
            // tour window blocks.
            UIThreadHelper.ExecuteAsyncOnUIThread(initialSetupViewContainerWindowController.ShowModalWindow);
        }

        private void OnWaitingForSyncFolderSettings()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // Employee users still have the login window open here, because
            // OnWaitingForClientCategory skipped the tour for them, so the tour opens at the
            // location step. Others are already in the tour and just move to that step. With no
            // setup window open, the stored sync folder path is reused.
            if (AreSetupTourWindowsShown)
            {
                if (configurationManager.CurrentUserType.HasValue &&
                    configurationManager.CurrentUserType == Sync.Common.Entities.Contacts.ContactType.Employee)
                {
                    ShowSetupTour(SetupStep.SelectFileSyncLocation);
                }
                else
                {
                 initialSetupViewContainerWindowController.SetCurrentStep(SetupStep.SelectFileSyncLocation);   
                }
            }
            else
            {
                applicationService.SetSyncFolderPath(applicationService.ApplicationSettings.SyncFolderPath);
            }
        }

        private void OnSkipSetupStepsRequested(object sender, EventArgs e)
        {
            Logger.Info("Skipping setup steps");
            // The service skips the remaining steps first. If the tour is open, its handler is
            // detached, the controller is cleared, and OnSetupTourClosed is posted so that a
            // deferred policy review can appear.
            applicationService.SkipSetupSteps();

            if(initialSetupViewContainerWindowController != null)
            {
                initialSetupViewContainerWindowController.SkipSetupStepsRequested -= OnSkipSetupStepsRequested;
                initialSetupViewContainerWindowController = null;
                UIThreadHelper.ExecuteAsyncOnUIThread(OnSetupTourClosed);
            }
        }

        private void OnSetupTourClosed()
        {
            // the review asked for while the setup tour was shown waited for it to close
            if (isPolicyNotificationSubsribed && policyManager.NeedPolicyReview)
            {
                ProcessFolderSyncPolicyUpdate();
            }
        }

        private void OnCannotVerifyStoredCredentials()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The status item is usable but offers no pause or history. UpdateTrayIcon's
            // credentials branch shows the offline icon and a connection message for this
            // substate.
            statusBarItem.Enabled = true;

            pauseResumeMenuItem.Hidden = true;
            recentlySyncedFilesMenuItem.Hidden = true;

            UpdateTrayIcon();
        }

        private void OnWaitingForSelectiveSyncSettings()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // Inside the tour the folder-selection step is shown. With no setup window open,
            // default selective sync settings are accepted without asking.
            if (AreSetupTourWindowsShown)
            {
                initialSetupViewContainerWindowController.SetCurrentStep(SetupStep.FoldersToSync);
                return;
            }
            else
            {
                Logger.Info("As login window was closed, setting selective sync settings to default.");
                applicationService.OnSelectiveSyncSettingsReceived();
            }
        }

        private void OnWaitingForCredentials()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The login window is created only once; further waiting-for-credentials states while
            // it is open reuse it.
            if (loginWindowController == null)
            {
                Logger.Info("Preparing to show login window");
                loginWindowController = windowControllerLocator.GetWindowController<UnifiedLoginWindowController>();
                loginWindowController.ShowUnifiedLoginWindow();
            }
        }

        private void OnApplicationStarted()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            statusBarItem.Enabled = true;
            // The icon task starts at once and repeats every 0.5 s, while the status task starts
            // after the three-second period. Both use taskGroupID, so OnShutdown can cancel them,
            // and the items hidden by OnCannotVerifyStoredCredentials are shown again here.
            taskScheduler.AddTask(
                new UpdateTrayIconTask(this),
                taskGroupID,
                TimeSpan.Zero,
                TimeSpan.FromMilliseconds(500)); // 0.5 sec, frequent updates to show animated icons

            taskScheduler.AddTask(
                new UpdateSyncStatusTask(this),
                taskGroupID,
                StatusUpdatePeriod,
                StatusUpdatePeriod);

            pauseResumeMenuItem.Hidden = false;
            recentlySyncedFilesMenuItem.Hidden = false;
            SetMenuItemsStatus(true);
        }

        private void OnLoggedIn()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // Plugin registration starts external processes and waits for them, so it runs off the
            // UI thread. First-run actions need IsFirstRun and EnableFirstRunActions explicitly
            // true; null counts as off.
            UIThreadHelper.ExecuteAsyncOnNonUIThread(() => EnsureFinderPluginIsRegistered());

            if (applicationService.IsFirstRun &&
                applicationService.ApplicationSettings.EnableFirstRunActions == true)
            {
                UIThreadHelper.ExecuteAsyncOnNonUIThread(PerformFirstRunActions);
            }
        }

        private void OnUpdating()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The login window is closed here only when it was opened for a relogin.
            if (loginWindowController != null && loginWindowController.IsPerformingRelogin)
            {
                loginWindowController.CloseLoginWindow();
                loginWindowController = null;
            }
        }

        private void EnsureFinderPluginIsRegistered()
        {
            // Registration is skipped only when single-instance mode is explicitly false; a null
            // setting proceeds.
            if (applicationService.ApplicationSettings.EnableSingleInstanceMode == false)
            {
                return;
            }
            try
            {
                Logger.Debug("Registering Finder plugin");
                // pluginkit is run twice, first to add the Finder extension bundle from the
                // installed application's Plugins folder and then to enable it by bundle
                // identifier. The exit codes are only logged, and any exception is caught so that
                // login continues.
                var registrationResult = ExecuteCommandSilently("/usr/bin/pluginkit", string.Format("-a /Applications/{0}.app/Contents/Plugins/FinderSyncPlugin.appex", CommonResources.ApplicationName));
                Logger.Debug("Finder plugin registration result: {0}", registrationResult);

                Logger.Debug("Enabling Finder plugin");
                var enableResult = ExecuteCommandSilently("/usr/bin/pluginkit", string.Format("-e use -i com.{0}.FinderPluginContainer.FinderSyncPlugin", CommonResources.ApplicationName));
                Logger.Debug("Finder plugin enabling result: {0}", enableResult);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Failed to register or enable Finder plugin");
            }
        }

        private int ExecuteCommandSilently(string executablePath, string arguments)
        {
            // Blocks until the process exits and returns its exit code; the output is not
            // captured.
            using (var process = System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo 
                {
                    FileName = executablePath,
                    Arguments = arguments,
                    CreateNoWindow = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private void PerformFirstRunActions()
        {
            // This runs off the UI thread and only opens the sync folder.
            UIThreadHelper.EnsureRunningOnNonUIThread();
            OpenSyncFolder();
        }

        private void OnApplicationStopping()
        {
            UIThreadHelper.EnsureRunningOnUIThread();
            // The status item is disabled while the application stops, so its menu cannot be used.
            statusBarItem.Enabled = false;
        }

        private void UpdateTrayIcon()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // Runs every 0.5 s through UpdateTrayIconTask. In the Updating substate, and in
            // SyncEnabled while syncing, the animation advances one frame per call; other listed
            // substates get fixed icons, and unlisted states keep the previous icon and tooltip.
            // isSyncing is true only in the SyncEnabled case with the service reporting sync.
            var isSyncing = false;
            var applicationState = applicationStateInfo.State;
            var applicationSubstate = applicationStateInfo.Substate;

            if (applicationState == ApplicationState.Running)
            {
                switch (applicationSubstate)
                {
                    case ApplicationSubstate.Updating:
                        statusBarItem.Image = GetNextInProcessIcon();
                        statusBarItem.ToolTip = "Updating sync status";
                        break;
                    case ApplicationSubstate.SyncEnabled:
                        isSyncing = applicationService.IsSyncing;
                        if (isSyncing)
                        {
                            statusBarItem.Image = GetNextInProcessIcon();
                            statusBarItem.ToolTip = "Syncing";
                        }
                        else
                        {
                            statusBarItem.Image = syncedIcon;
                            statusBarItem.ToolTip = "All files are up to date";
                        }
                        break;
                    case ApplicationSubstate.SyncDisabled:
                        statusBarItem.Image = pausedIcon;
                        statusBarItem.ToolTip = "Paused";
                        break;
                    case ApplicationSubstate.Offline:
                        statusBarItem.Image = offlineIcon;
                        statusBarItem.ToolTip = "Offline";
                        break;
                }
            }
            else if (applicationState == ApplicationState.WaitingForCredentials &&
                applicationSubstate == ApplicationSubstate.CannotVerifyStoredCredentials)
            {
                statusBarItem.Image = offlineIcon;
                statusBarItem.ToolTip = "Cannot connect to the server";
            }

            // The progress menu items are refreshed on every tick, whatever the state.
            UpdateFileTransferProgressMessages(isSyncing);
        }

        private NSImage GetNextInProcessIcon()
        {
            var lastIndex = inProcessIconList.Length - 1;
            // The index wraps around after the last frame. With four frames it goes 0, 1, 2, 3, 0,
            // so starting from 0 the first call returns the second image, which follows the first
            // frame that Run put on the status item.
            inProcessIconIndex = (inProcessIconIndex < lastIndex) ? inProcessIconIndex + 1 : 0;

            return inProcessIconList[inProcessIconIndex];
        }

        private void UpdateFileTransferProgressMessages(bool isSyncing)
        {
            // The Option key state is read on every tick and passed into the view model together
            // with the progress and the syncing flag.
            var currentModifierFlags = NSEvent.CurrentModifierFlags;

            // Counts the items inserted during this call, so that a newly inserted separator lands
            // directly below them.
            var addedItemCounter = 0;
            var isAlternateButtonPressed = (currentModifierFlags & NSEventModifierMask.AlternateKeyMask) > 0;
            var viewModel = new SyncStatusViewModel(syncProgress ?? SyncProgress.Default, isSyncing, isAlternateButtonPressed);

            if (viewModel.ShowDownloadMessage)
            {
                downloadInfoMenuItem.Hidden = false;

                // Items are inserted at index 0 only when not already present. When both are new,
                // download goes in at 0 and upload is then inserted at 0 above it, so the counter
                // reaches 2 and the separator goes in at index 2, below both.
                if (!downloadInfoMenuItemAdded)
                {
                    addedItemCounter += 1;

                    downloadInfoMenuItemAdded = true;
                    statusBarMenu.InsertItem(downloadInfoMenuItem, 0);
                }

                downloadInfoMenuItem.Title = viewModel.DownloadMessage;
            }
            else
            {
                downloadInfoMenuItem.Hidden = true;

                if (downloadInfoMenuItemAdded)
                {
                    statusBarMenu.RemoveItem(downloadInfoMenuItem);
                    downloadInfoMenuItemAdded = false;
                }
            }

            if (viewModel.ShowUploadMessage)
            {
                uploadInfoMenuItem.Hidden = false;

                if (!uploadInfoMenuItemAdded)
                {
                    addedItemCounter += 1;
                    
                    uploadInfoMenuItemAdded = true;
                    statusBarMenu.InsertItem(uploadInfoMenuItem, 0);
                }

                uploadInfoMenuItem.Title = viewModel.UploadMessage;
            }
            else
            {
                uploadInfoMenuItem.Hidden = true;

                if (uploadInfoMenuItemAdded)
                {
                    uploadInfoMenuItemAdded = false;
                    statusBarMenu.RemoveItem(uploadInfoMenuItem);
                }
            }

            // The separator is present only while the view model reports a visible message, and it
            // is removed as soon as none is.
            if (viewModel.IsAnyMessageVisible)
            {
                progressMenuItemsSeparator.Hidden = false;

                if (!progressMenuItemsSeparatorAdded)
                {
                    progressMenuItemsSeparatorAdded = true;
                    statusBarMenu.InsertItem(progressMenuItemsSeparator, addedItemCounter);
                }
            }
            else
            {
                progressMenuItemsSeparator.Hidden = true;

                if (progressMenuItemsSeparatorAdded)
                {
                    progressMenuItemsSeparatorAdded = false;
                    statusBarMenu.RemoveItem(progressMenuItemsSeparator);
                }
            }

            if (isSyncing)
            {
                // While syncing, the view model's tooltip replaces the plain "Syncing" text set
                // just before in UpdateTrayIcon.
                statusBarItem.ToolTip = viewModel.ToolTipMessage;
            }
        }

        private void UpdateSyncStatus()
        {
            UIThreadHelper.EnsureRunningOnNonUIThread();

            try
            {
                // Runs every three seconds on the scheduler thread. Progress is fetched while
                // syncing, and once more on the first poll after syncing ends so that final
                // figures replace mid-sync ones; after that no further queries are made. Errors
                // are logged and do not leave this method.
                if (applicationService.IsSyncing)
                {
                    syncProgress = applicationService.GetSyncProgress();
                    wasSyncing = true;
                }
                else if (wasSyncing)
                {
                    syncProgress = applicationService.GetSyncProgress();
                    wasSyncing = false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to update sync status.");
            }
        }

        private void BrowsePath(string path)
        {
            // A null path becomes empty. Backslashes and double quotes are escaped and the whole
            // value is wrapped in quotes so that it reaches /usr/bin/open as one argument; for
            // example a"b becomes "a\"b". The process handle is disposed without waiting for it to
            // exit.
            var escapedPath = (path ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            using (System.Diagnostics.Process.Start("/usr/bin/open", "\"" + escapedPath + "\""))
            {
            }
        }

        private void EnsureSettingsWindowClosed()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The window is closed and the reference is cleared, so a later ShowSettingView gets a
            // new controller.
            if (settingsViewController != null)
            {
                settingsViewController.CloseWindow();
                settingsViewController = null;
            }
        }

        private void OnPolicyReviewNeeded(object sender, EventArgs e)
        {
            // The event can fire on any thread, so the review is posted to the UI thread.
            UIThreadHelper.ExecuteAsyncOnUIThread(ProcessFolderSyncPolicyUpdate);
        }

        private void ProcessFolderSyncPolicyUpdate()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The review is skipped while a policy window or a setup window is open;
            // OnSetupTourClosed checks again after the tour.
            if (isPolicyApproveWindowShown || AreSetupTourWindowsShown)
            {
                Logger.Info("Policy update notification window already shown.");
                return;
            }

            Logger.Info("Closing settings window if opened");
            // The settings window is closed first, so the policy window is the only one open.
            EnsureSettingsWindowClosed();

            Logger.Info("Showing folder policy acceptance dialog");
            isPolicyApproveWindowShown = true;
            try
            {
                if(folderPolicyAcceptWindowController == null)
                {
                    folderPolicyAcceptWindowController = windowControllerLocator.GetWindowController<TopLevelFolderSyncPolicyWindowController>();
                }

                folderPolicyAcceptWindowController.ShowModalSyncPolicyApprovalWindow();
            }
            finally
            {
                // The controller and flag are cleared whether the show call returns or throws, so
                // a later review can open a new window.
                folderPolicyAcceptWindowController = null;
                isPolicyApproveWindowShown = false;
            }
        }

        // Action to handle Pause syncing/Resume syncing menu item click
        [Export("observePauseResumeButtonClicked")]
        private void OnPauseResumeClick()
        {
            // The choice uses the last state snapshot, and the service call runs off the UI
            // thread.
            if (applicationStateInfo.Substate == ApplicationSubstate.SyncDisabled)
            {
                UIThreadHelper.ExecuteAsyncOnNonUIThread(
                    () => applicationService.EnableSync());
            }
            else
            {
                UIThreadHelper.ExecuteAsyncOnNonUIThread(
                    () => applicationService.DisableSync());
            }
        }

        // Action to handle Exit menu item click
        [Export("observeExitButtonClicked")]
        private void ObserveExitButtonClicked()
        {
            // The confirmation dialog is posted rather than shown inside the menu action callback.
            UIThreadHelper.ExecuteAsyncOnUIThread(HandleApplicationExitButtonClick);
        }

        private void HandleApplicationExitButtonClick()
        {
            try
            {
                Logger.Info("Exit button clicked.");
                var result = dialogManager.ShowDialog(
                    string.Format("Are you sure you want stop synchronization and close {0}?", CommonResources.ApplicationDisplayName),
                    DialogType.Confirmation,
                    CommonResources.ApplicationDisplayName,
                    ButtonTypes.Yes | ButtonTypes.No,
                    enabledButtons:
                    ButtonTypes.Yes | ButtonTypes.No);

                Logger.Info("User replied to application close confirmation: {0}", result);

                // Only a Yes answer shuts down; any other result leaves the application running.
                if (result == ButtonTypes.Yes)
                {
                    applicationShutdownManager.Shutdown();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error on shutdown.");
            }
        }

        [Export("observeSettingsButtonClicked")]
        private void OnSettingsButtonMenuItemClicked()
        {
            UIThreadHelper.ExecuteAsyncOnUIThread(ShowSettingView);
        }

        private void ShowSettingView()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The Settings item is disabled while its window is open so it cannot be opened twice.
            // The finally block re-enables it and clears the controller even if showing fails.
            showSettingsWindowItem.Enabled = false;

            try
            {
                settingsViewController = windowControllerLocator.GetWindowController<SettingsViewController>();
                settingsViewController.ShowModalSettingsWindow();
            }
            finally
            {
                settingsViewController = null;
                showSettingsWindowItem.Enabled = true;
            }
        }

        // Action to handle OpenSyncFolder menu item click
        [Export("observeSyncFolderButtonClicked")]
        private void OnOpenSyncFolderClick()
        {
            UIThreadHelper.ExecuteAsyncOnNonUIThread(OpenSyncFolder);
        }

        private void OpenSyncFolder()
        {
            UIThreadHelper.EnsureRunningOnNonUIThread();

            try
            {
                // The folder opens only in the Running state; in any other state the call is
                // logged and returns. Errors are logged rather than thrown to the caller.
                if (applicationStateInfo.State != ApplicationState.Running)
                {
                    Logger.Info("Trying to open sync folder in not application running state.");
                    return;
                }
                Logger.Info("Opening SyncFolder.");
                
                BrowsePath(configurationManager.SyncFolderPath);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in OpenSyncFolder method.");
            }
        }

        // Action to handle LaunchWeb menu item click
        [Export("observeLaunchWebButtonClicked")]
        private void OnLaunchWebClick()
        {
            UIThreadHelper.ExecuteAsyncOnNonUIThread(LaunchWeb);
        }

        private void LaunchWeb()
        {
            UIThreadHelper.EnsureRunningOnNonUIThread();

            try
            {
                // The URL comes from the service, and its AbsoluteUri is handed to BrowsePath,
                // which opens it with the default handler through /usr/bin/open.
                var url = applicationService.GetBrowseSyncFolderUrl();
                BrowsePath(url.AbsoluteUri);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in LaunchWeb method.");
            }
        }

        [Export("observeRecentlySyncedFileButtonClicked:")]
        private void OnRecentlySyncedFilesDropDownItemClick(NSObject sender)
        {
            // The path comes from ToolTip, set in MenuWillOpen only for files that exist, and is
            // opened off the UI thread.
            var menuItem = sender as NSMenuItem;
            if (menuItem == null)
            {
                return;                
            }

            var localPath = menuItem.ToolTip;
            if (!string.IsNullOrEmpty(localPath))
            {
                UIThreadHelper.ExecuteAsyncOnNonUIThread(() => BrowsePath(localPath));
            }
        }

        private void SetMenuItemsStatus(bool areMenuItemsEnabled)
        {       
            // Only the open-folder and web items follow this flag; the Pause and Settings items
            // are handled separately.
            openSyncFolderItem.Enabled = areMenuItemsEnabled;
            launchWebItem.Enabled = areMenuItemsEnabled;

        }

        private void ShowUserNotification(string notificationMessage)
        {
            // The notification goes through the notification center taken in Run, so Run must have
            // executed first; it has no action button.
            var notification = new NSUserNotification
            {
                Title = CommonResources.ApplicationDisplayName,
                InformativeText = notificationMessage,
                HasActionButton = false 
            };

            notificationCenter.ScheduleNotification(notification);
        }

        /// <summary>
        /// The base class for the scheduled tasks. It keeps a reference to the controller so that
        /// nested tasks can call its private update methods.
        /// </summary>
        private abstract class TrayApplicationTask : Task
        {
            protected TrayApplicationTask(Logger logger, MacTrayApplicationController app)
                : base(logger)
            {
                this.App = app;
            }

            protected MacTrayApplicationController App { get; private set; }
        }

        /// <summary>
        /// Task that updates synchronization status and application icon.
        /// </summary>
        private class UpdateTrayIconTask : TrayApplicationTask
        {
            /// <summary>
            /// Instance of Logger.
            /// </summary>
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Initializes a new instance of the <see cref="MacTrayApplicationController.UpdateTrayIconTask"/> class.
            /// </summary>
            public UpdateTrayIconTask(MacTrayApplicationController app)
                : base(TaskLogger, app)
            {
            }

            /// <summary>
            /// Performs a task.
            /// </summary>
            protected override void DoWork()
            {
                // Runs on the scheduler thread and only posts UpdateTrayIcon, because that method
                // touches AppKit and checks that it is on the UI thread.
                UIThreadHelper.ExecuteAsyncOnUIThread(App.UpdateTrayIcon);
            }
        }

        /// <summary>
        /// Task that queries engine for sync status. This is a real heavy task that will query the engine.
        /// </summary>
        private class UpdateSyncStatusTask : TrayApplicationTask
        {
            /// <summary>
            /// Instance of Logger.
            /// </summary>
            private static readonly Logger TaskLogger = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Initializes a new instance of the <see cref="MacTrayApplicationController.UpdateSyncStatusTask"/> class.
            /// </summary>
            public UpdateSyncStatusTask(MacTrayApplicationController app)
                : base(TaskLogger, app)
            {
            }

            /// <summary>
            /// Performs a task.
            /// </summary>
            protected override void DoWork()
            {
                // Called directly on the scheduler thread, since UpdateSyncStatus requires a
                // non-UI thread for its service queries.
                App.UpdateSyncStatus();
            }
        }
    }
}
