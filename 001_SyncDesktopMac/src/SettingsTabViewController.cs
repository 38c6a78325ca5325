/*
 * Runs the settings tab's change of sync folder location. Choosing a folder in
 * syncFolderPathControl validates it through the remap service, offers a retry dialog on failure,
 * and sets NeedRemap. SaveChanges then calls ScheduleRemapTask, which shows a progress sheet, runs
 * the remap on another thread and reports progress to the controls. While a remap runs, CanClose
 * is false and CanWindowCloseChange is raised with false. At the end the event is raised with
 * true, unless the user chose Retry, in which case the remap is scheduled again.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using AppKit;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Mac.Base;

    using Core.Application;
    using Core.Application.Entities;
    using Core.Common.IO;
    using Core.Common.MappingsValidation;
    using Core.Configuration;

    using Desktop.Common.UI;
    using Desktop.Common.UI.Dialogs;

    using Foundation;

    using NLog;

    using Resources;

    [Register("SettingsTabViewController")]
    public partial class SettingsTabViewController : TabItemViewControllerWithParentWindow
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IRemapService remapService;
        private readonly IFileSystem fileSystem;
        private readonly IDialogManager dialogManager;
        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Set just before the worker starts and cleared in the continuation, so a further
        /// ScheduleRemapTask call during a remap does not start another one.
        /// </summary>
        private bool remapIsInProgress;
        
        public SettingsTabViewController(IRemapService remapService, 
                                         IFileSystem fileSystem, 
                                         IDialogManager dialogManager, 
                                         IConfigurationManager configurationManager) : base("SettingsTabView", NSBundle.MainBundle)
        {
            Guard.NotNull(remapService, "remapService");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(dialogManager, "dialogManager");
            Guard.NotNull(configurationManager, "configurationManager");

            this.Initialize();

            this.remapService = remapService;
            this.fileSystem = fileSystem;
            this.dialogManager = dialogManager;
            this.configurationManager = configurationManager;

            this.CanClose = true;
        }

        /// <summary>
        /// Raised with false when a remap starts, and with true when it finishes without a retry.
        /// </summary>
        public event EventHandler<CanWindowCloseChangeEventArgs> CanWindowCloseChange;

        public new SettingsTabView View
        {
            get 
            {
                return (SettingsTabView)base.View;
            }
        }

        /// <summary>
        /// True only when the last validation of a chosen path succeeded; SaveChanges returns
        /// without remapping while it is false.
        /// </summary>
        public bool NeedRemap { get; private set; }

        /// <summary>
        /// False from SaveChanges until the remap finishes without a retry, or until the user picks
        /// Abort in a problem dialog.
        /// </summary>
        public bool CanClose { get; private set; }

        private string SyncLocationPath
        {
            get
            {
                // Builds the target from the folder shown in the path control plus the sync folder
                // name; for example, a control showing /Volumes/Data gives /Volumes/Data followed
                // by CommonResources.SyncFolderName.
                return (string)LocalPath.Create(this.syncFolderPathControl.Url.Path).Append(CommonResources.SyncFolderName);
            }
        }

        public void SaveChanges()
        {
            this.VerifyConfigured();

            if (!this.NeedRemap)
            {
                return;
            }

            // The remap runs asynchronously, so SaveChanges returns while the progress sheet is
            // still shown.
            this.ScheduleRemapTask();
            this.CanClose = false;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            this.syncFolderLocationLabel.StringValue = string.Format("{0} location", CommonResources.SyncFolderName);
            this.changeLocationProgressTitle.StringValue = string.Format("Changing {0}", CommonResources.SyncFolderName);
            // The warning box starts hidden and is shown only once a chosen path validates.
            this.changeLocationWarningBox.Hidden = true;
            this.changeLocationWarning.AttributedStringValue = this.GetAttributedStringForErrorMessage(string.Format("All the files will be moved to the new location. \r\nPlease ensure that all the files on your PC are closed before clicking Update. \r\nPlease refrain from opening any files in {0} while the sync folder is being changed.", CommonResources.ApplicationDisplayName));
            // The control starts on the configured sync folder path, and selectedPathChanged
            // resets it to this same value when a choice does not lead to a remap.
            this.syncFolderPathControl.Url = new NSUrl(this.configurationManager.SyncFolderPath, true);
        }

        /// <summary>
        /// Extends the base check to the four injected services, throwing InvalidOperationException
        /// for the first one that is null.
        /// </summary>
        protected override void VerifyConfigured()
        {
            base.VerifyConfigured();

            if (this.remapService == null)
            {
                throw new InvalidOperationException("Remap Service is not set");
            }

            if (this.fileSystem == null)
            {
                throw new InvalidOperationException("File System is not set");
            }

            if (this.dialogManager == null)
            {
                throw new InvalidOperationException("Dialog Manager is not set");
            }

            if (this.configurationManager == null)
            {
                throw new InvalidOperationException("Configuration Manager is not set");
            }
        }

        /// <summary>
        /// Loops until the path validates or the user leaves the error dialog with anything other
        /// than Retry; Retry revalidates the same path.
        /// </summary>
        private void ValidateChangeLocationPath(string path)
        {
            while (true)
            {
                var remapValidationResult = this.remapService.ValidatePath(path);
                // On success the loop ends with NeedRemap true and the move warning visible, and
                // no dialog is shown.
                if (remapValidationResult == MappedFolderLocalValidationResult.ValidationSucceeded)
                {
                    this.NeedRemap = true;
                    this.changeLocationWarningBox.Hidden = false;
                    return;
                }

                // A failed check clears NeedRemap and hides the warning before the dialog appears,
                // so SaveChanges will not remap to this path.
                this.changeLocationWarningBox.Hidden = true;
                this.NeedRemap = false;

                // The message, the shown buttons, the enabled buttons and the default button all
                // come from ChangeLocationDisplayHelper according to the validation result; the
                // message also uses the drive info for the path.
                var shownButton = this.dialogManager.ShowDialog(
                    ChangeLocationDisplayHelper.GetErrorMessageByRemapValidationResult(
                        remapValidationResult,
                        path,
                        this.fileSystem.GetDriveInfo(path)),
                    DialogType.Question,
                    title: ChangeLocationDisplayHelper.ErrorDialogTitle,
                    buttonTypes: ChangeLocationDisplayHelper.GetShownButtonsByRemapValidationResult(remapValidationResult),
                    enabledButtons: ChangeLocationDisplayHelper.GetEnabledButtonsByRemapValidationResult(remapValidationResult),
                    defaultButton: ChangeLocationDisplayHelper.GetDefaultButtonsByRemapValidationResult(remapValidationResult));

                // A null result counts the same as any non-Retry button and ends the loop.
                if (shownButton != null && shownButton.Value == ButtonTypes.Retry)
                {
                    continue;
                }

                break;
            }
        }

        private NSAttributedString GetAttributedStringForErrorMessage(string value)
        {
            // A fixed, fully opaque 0.6 grey in sRGB, used for the move warning.
            NSColor color = NSColor.FromSrgb(0.6f, 0.6f, 0.6f, 1f);
            NSStringAttributes attributes = new NSStringAttributes { ForegroundColor = color };
            return new NSAttributedString(value, attributes);
        }

        private void ScheduleRemapTask()
        {
            // Calls made while a remap runs return here without raising events or showing another
            // sheet.
            if (this.remapIsInProgress)
            {
                // do not scheduling a new remap task if one is already in progress
                return;
            }

            // The path is captured once, so the worker, the callbacks and the retry dialog all use
            // the same path even if the control changes later.
            var pathToRemap = this.SyncLocationPath;

            // Tells listeners that the window must not close while the remap runs.
            this.RaiseEvent(this.CanWindowCloseChange, new CanWindowCloseChangeEventArgs(false));

            var watch = new Stopwatch();
            watch.Start();

            // proceedRemap, numberOfFiredNotifications and watch are captured by the callbacks and
            // the continuation, so each scheduled remap gets its own set.
            var proceedRemap = false;
            this.remapIsInProgress = true;
            var numberOfFiredNotifications = 0;

            // Shows the starting message at 0% before the sheet appears.
            this.OnRemapProgressObtained(ChangeLocationDisplayHelper.GetMessageByRemapState(RemapState.ChangeLocation, this.SyncLocationPath), 0, false);

            var application = NSApplication.SharedApplication;
            application.BeginSheet(this.changeLocationProgressWindow, this.ParentWindow);

            // Remap runs on another thread; the continuation, given
            // TaskScheduler.FromCurrentSynchronizationContext, runs on the context that was
            // current when this method was called.
            Task.Factory.StartOnAnotherThread(() =>
            {
                this.remapService.Remap(
                    pathToRemap,
                    (filesTransferred, filesOverall, sizeTransferred, sizeOverall, state) =>
                    {
                        var elapsed = watch.ElapsedMilliseconds;
                        // The percentage comes from bytes, not from file count; for example, 25 MB
                        // of 100 MB gives 25, and a total of zero counts as 100 instead of
                        // dividing by zero.
                        var percentage = sizeOverall == 0 ? 100 : (int)(((double)sizeTransferred / sizeOverall) * 100f);
                        // The remaining time scales the elapsed time by remaining percent over
                        // done percent, divides by at least 1, and gives 0 during the first
                        // second; for example, 4000 ms at 25% gives 4000 * 75 / 25 / 1000 = 12
                        // seconds.
                        var estimatedTimeSpanInSeconds = (elapsed < 1000) ? 0 : (int)(((double)elapsed * (100 - percentage) / (percentage < 1 ? 1 : percentage)) / 1000d);
                        // Every state other than DuplicateFiles updates the sheet on each callback
                        // with that state's message; only DuplicateFiles gets the throttled
                        // detailed message.
                        if (state != RemapState.DuplicateFiles)
                        {
                            this.OnRemapProgressObtained(ChangeLocationDisplayHelper.GetMessageByRemapState(state, pathToRemap), percentage, true);
                            return;
                        }

                        // Throttles the detailed message so that message number n (counted from 0)
                        // is shown only after elapsed time passes n seconds; after 3 messages, a
                        // callback at 2500 ms is skipped and one at 3100 ms is shown.
                        var nextNotificationTime = numberOfFiredNotifications * 1000;
                        if(elapsed <= nextNotificationTime)
                        {
                            return;
                        }

                        // Shows the remaining file count and the remaining size in whole
                        // megabytes, with integer division dropping the fraction.
                        var message = string.Format(
                            "Moving files to '{0}'\n{1}files ({2}MB), {3} left",
                            ChangeLocationDisplayHelper.GetDisplaySyncLocation(pathToRemap),
                            filesOverall - filesTransferred,
                            (sizeOverall - sizeTransferred) / 1024 / 1024,
                            ChangeLocationDisplayHelper.GetTimeLeft(estimatedTimeSpanInSeconds));

                        this.OnRemapProgressObtained(message, percentage, false);

                        numberOfFiredNotifications++;
                    },
                    remapProblem =>
                    {
                        // On a remap problem, the same helper-built dialog as in validation is
                        // shown, and its answer is stored for the continuation instead of being
                        // acted on here.
                        var shownButton = this.dialogManager.ShowDialog(
                            ChangeLocationDisplayHelper.GetErrorMessageByRemapValidationResult(
                                remapProblem,
                                pathToRemap,
                                this.fileSystem.GetDriveInfo(pathToRemap)),
                            DialogType.Question,
                            title: ChangeLocationDisplayHelper.ErrorDialogTitle,
                            buttonTypes: ChangeLocationDisplayHelper.GetShownButtonsByRemapValidationResult(remapProblem),
                            enabledButtons: ChangeLocationDisplayHelper.GetEnabledButtonsByRemapValidationResult(remapProblem),
                            defaultButton: ChangeLocationDisplayHelper.GetDefaultButtonsByRemapValidationResult(remapProblem));

                        if (shownButton != null)
                        {
                            // Retry makes the continuation schedule the whole remap again, and any
                            // other button sets proceedRemap false; a null answer leaves both
                            // proceedRemap and CanClose as they were.
                            proceedRemap = shownButton.Value == ButtonTypes.Retry;

                            if (shownButton.Value == ButtonTypes.Abort)
                            {
                                // Abort alone allows closing again at once, before the remap task
                                // ends.
                                this.CanClose = true;
                            }
                        }
                    });
            }).ContinueWith(
                task =>
                {
                    watch.Stop();

                    // Failure or cancellation shows a fixed message at 100% and logs the task's
                    // exception; the cleanup below runs either way.
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        this.OnRemapProgressObtained("ChangeLocation was completed with errors.\nThe application will be restarted", 100, true);

                        Logger.Error(task.Exception, "Failed to remap");
                    }

                    // The flag is cleared before a possible retry so the nested ScheduleRemapTask
                    // call is not rejected by its own guard.
                    this.remapIsInProgress = false;
                    // Ends the sheet session and hides the panel for both outcomes; a retry opens
                    // a fresh sheet through ScheduleRemapTask.
                    application.EndSheet(this.changeLocationProgressWindow);
                    this.changeLocationProgressWindow.OrderOut(this);
                    if (proceedRemap)
                    {
                        this.ScheduleRemapTask();
                    }
                    else
                    {
                        // Without a retry, the window may close again and listeners are told so.
                        this.CanClose = true;
                        this.RaiseEvent(this.CanWindowCloseChange, new CanWindowCloseChangeEventArgs(true));
                    }
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Updates the bar and the message through UIThreadHelper.ExecuteOnUIThread, because it is
        /// called from the remap callbacks as well as from the UI side; the bar takes the
        /// percentage directly as a value from 0 to 100.
        /// </summary>
        private void OnRemapProgressObtained(string message, int percentage, bool operationCompleted)
        {
            UIThreadHelper.ExecuteOnUIThread(
                () =>
                {
                    this.changeLocationProgressBar.DoubleValue = percentage;
                    this.changeLocationProgressMessage.StringValue = message;
                });
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Handles a click in the path control: the clicked item becomes the control's URL, the
        /// derived sync location is validated, and if validation does not end with NeedRemap set,
        /// the control goes back to the configured folder.
        /// </summary>
        partial void selectedPathChanged(NSPathControl sender)
        {
            this.VerifyConfigured();

            var path = sender.ClickedPathItem.Url;
            sender.Url = path;
            this.ValidateChangeLocationPath(this.SyncLocationPath);

            if (this.NeedRemap)
            {
                return;
            }

            // A choice that does not lead to a remap returns the display to the saved sync folder
            // path.
            this.syncFolderPathControl.Url = new NSUrl(this.configurationManager.SyncFolderPath, true);
        }
    }
}
