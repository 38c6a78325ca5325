/*
 * Handles diagnostic report flows on the Mac. After an unhandled exception it offers to send a
 * report. On user request it either creates and uploads a report, or creates one and moves it to
 * the Desktop. Each flow builds the report off the UI thread through the inherited
 * DiagnosticService while a modal ProgressViewController window runs on the UI thread. That
 * window's Cancel button cancels the token passed to creation and upload. All flows share the
 * progressMessageViewController field, which background steps update through UIThreadHelper, and a
 * failed upload falls back to putting the file on the Desktop.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application;
using Sync.Server.WebServices.StorageService.Client.DiagnosticService;
using Sync.Desktop.Core.Application.Impl;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Resources;
using Sync.Desktop.Common.UI.Dialogs;

namespace Sync.Desktop.Mac.Impl
{
    public class MacHealthReportigService : HealthReportingServiceBase
    {
        /// <summary>
        /// Status text shown while a report is being built; applied by
        /// SetCreatingReportProgressState.
        /// </summary>
        private const string CreatingReportFile = "Creating diagnostic report. It may take several minutes.";

     
        #region Internal members

        /// <summary>
        /// Used for error dialogs when report creation or opening the report folder fails.
        /// </summary>
        private IDialogManager dialogManager;

        #endregion

        #region Public constructors

        /// <summary>
        /// The base class receives a logger named for this class; a null dialogManager is rejected
        /// by Guard before it is stored.
        /// </summary>
        public MacHealthReportigService(IDialogManager dialogManager, IDiagnosticService diagnosticService, IDiagnosticServiceClient diagnosticServiceClient,
           IConfigurationManager configurationManager, IFileSystem fileSystem)
            : base(diagnosticService, diagnosticServiceClient, fileSystem, configurationManager, LogManager.GetCurrentClassLogger())
        {
            Guard.NotNull(dialogManager, "dialogManager");
            this.dialogManager = dialogManager;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Taken only with TryEnter, so one unhandled exception is processed at a time and any that
        /// arrive meanwhile are dropped instead of queued.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Shared by every flow below: each flow assigns a new window controller here, and
        /// background steps such as TrySendReportWithProgressShowing update whichever controller
        /// the field holds when they run.
        /// </summary>
        private ProgressViewController progressMessageViewController;

        /// <summary>
        /// Asks the user whether to send a report for the exception and, on Ok, creates and uploads
        /// it while a cancellable progress window is shown. Failures during this processing are
        /// logged as fatal and swallowed, so the method does not throw back to the code that
        /// reported the exception.
        /// </summary>
        public override void TryProcessUnhandledException(Exception e)
        {
            Guard.NotNull(e, "e");
            // A zero timeout makes this return at once when another thread holds the lock; this
            // return sits before the try, so the finally block never calls Monitor.Exit for a lock
            // that was not taken.
            if (!Monitor.TryEnter(syncRoot, TimeSpan.Zero))
            {
                return;
            }

            try
            {
                Thread.Sleep(2000);
                UIThreadHelper.ExecuteOnUIThread(() =>
                {
                    progressMessageViewController = new ProgressViewController();
                    progressMessageViewController.WindowTitle = CommonResources.ApplicationDisplayName;
                    progressMessageViewController.MessageBoxButtons =  ButtonTypes.Ok | ButtonTypes.Cancel;
                    progressMessageViewController.ShowProgressIndicator = false;
                    progressMessageViewController.StatusMessage = "An error occured. Do you want to send diagnostic report?";
                    progressMessageViewController.ShowModalProgressWindow();
                });

                // The choice is read after the UI-thread call, so it relies on the first modal
                // window having closed; any result other than Ok ends processing without a report.
                if (progressMessageViewController.DialogResult == ButtonTypes.Ok)
                {
                    // The only cancellation for the crash report; it is cancelled from the second
                    // window's Cancel button below.
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken cancellationToken = cancellationTokenSource.Token;

                    UIThreadHelper.ExecuteAsyncOnNonUIThread(() =>
                    {
                        // A null result means no report file was produced, so nothing is uploaded.
                        var reportFileInfo = DiagnosticService.CreateReportFile(DiagnosticReportMarkers.GetByOriginator(DiagnosticReportRequestOriginator.ClientAppCrash), cancellationToken);
                        if (reportFileInfo == null)
                            return;

                        TrySendReportWithProgressShowing(reportFileInfo, cancellationToken);
                    });

                    // Report creation is already running when this second window opens in the
                    // creating state; closing it with Cancel signals the token used by creation
                    // and upload.
                    UIThreadHelper.ExecuteOnUIThread(() =>
                    {
                        progressMessageViewController = new ProgressViewController();
                        SetCreatingReportProgressState(progressMessageViewController);
                        progressMessageViewController.ShowModalProgressWindow();
                        if (progressMessageViewController.DialogResult == ButtonTypes.Cancel)
                            cancellationTokenSource.Cancel();
                    });
                }
            }
            catch (Exception processingException)
            {
                Logger.Fatal(processingException, "Cannot process unhandled exception");
            }
            finally
            {
                // Reached only after the lock was acquired, so this exit always matches the
                // TryEnter above.
                Monitor.Exit(syncRoot);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Creates a report and uploads it while a modal progress window is shown. The window's
        /// Cancel button cancels the local cts, which is the token creation and upload observe; the
        /// cancellationToken parameter is not read here. The returned task completes once the modal
        /// window has closed, not when the upload finishes.
        /// </summary>
        protected override Task SendManuallyRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            var cts = new CancellationTokenSource();
            // Set on the UI thread when creation throws, so the window is not shown at all if the
            // failure was handled before the UI-thread block below runs.
            var creationFailed = false;

            UIThreadHelper.ExecuteOnUIThread(() =>
            {
                progressMessageViewController = new ProgressViewController();
                SetCreatingReportProgressState(progressMessageViewController);
            });

            // Creation and upload run on another thread while the UI thread shows the window; a
            // cancellation surfaces as OperationCanceledException and is only logged, while other
            // errors close the window.
            Task.Factory.StartOnAnotherThread(
                () =>
                    {
                        try
                        {
                            var reportFileInfo = DiagnosticService.CreateReportFile(
                                DiagnosticReportMarkers.GetByOriginator(
                                    DiagnosticReportRequestOriginator.ClientUserRequest), cts.Token);
                            TrySendReportWithProgressShowing(reportFileInfo, cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            Logger.Info("Report creation was cancelled by user");
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "An error occured while report creating.");
                            UIThreadHelper.ExecuteOnUIThread(() =>
                                {
                                    creationFailed = true;
                                    progressMessageViewController.CloseProgressWindow();
                                });
                        }
                    });

            // Completed from the UI thread after the window closes; an exception from showing the
            // window is passed to the task instead of thrown.
            var tcs = new TaskCompletionSource<object>();

            UIThreadHelper.ExecuteOnUIThread(
                    () =>
                        {
                            try
                            {
                                if (!creationFailed)
                                    progressMessageViewController.ShowModalProgressWindow();
                                // Cancel cancels cts, stopping any creation or upload still
                                // running.
                                if (progressMessageViewController.DialogResult == ButtonTypes.Cancel)
                                    cts.Cancel();
                                tcs.TrySetResult(null);
                            }
                            catch (Exception e)
                            {
                                tcs.TrySetException(e);
                            }
                        });

            return tcs.Task;
        }

        /// <summary>
        /// Creates a report without uploading it, moves it to the Desktop and offers Ok to open the
        /// containing folder. Unlike the send flow, the controller is created on the calling
        /// thread, and the worker thread applies the creating state through
        /// SetCreatingReportProgressState. The cancellationToken parameter is not read; cts is
        /// cancelled by the window's Cancel button.
        /// </summary>
        protected override Task CreateManuallyRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            var cts = new CancellationTokenSource();
            progressMessageViewController = new ProgressViewController();

            // Filled by the worker once the file has moved; the window switches its button to Ok
            // only after that assignment.
            var linkToReport = string.Empty;

            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        SetCreatingReportProgressState(progressMessageViewController);
                        var reportFileInfo = DiagnosticService.CreateReportFile(
                            DiagnosticReportMarkers.GetByOriginator(
                                DiagnosticReportRequestOriginator.ClientUserRequest), cts.Token);

                        var reportFile = reportFileInfo.FullPath;

                        UIThreadHelper.ExecuteOnUIThread(() =>
                            {
                                progressMessageViewController.StatusMessage = "Copying report to desktop.";
                            });

                        Logger.Info("Report was created at {0}", reportFile);

                        // The report leaves its created location and is placed on the Desktop,
                        // replacing a file of the same name.
                        linkToReport = MoveReportFileToDesktop(reportFile); 

                        UIThreadHelper.ExecuteOnUIThread(() =>
                        {
                            progressMessageViewController.MessageBoxButtons = ButtonTypes.Ok;
                            progressMessageViewController.ShowProgressIndicator = false;
                            progressMessageViewController.StatusMessage =
                                string.Format("Diagnostic report was created. \r\n{0}", Path.GetFileName(linkToReport));
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        Logger.Info("Report creation cancelled by user.");
                    }
                    catch (Exception e)
                    {
                        // Any other failure closes the progress window and shows an error dialog
                        // on the UI thread, then is logged; cancellation above is only logged.
                        UIThreadHelper.ExecuteOnUIThread(() =>
                            {
                                progressMessageViewController.CloseProgressWindow();
                                dialogManager.ShowDialog("Failed to create a report", DialogType.Error);
                            });
                        Logger.Error(e, "Failed to create diagnostic report.");
                    }
                });


            var tcs = new TaskCompletionSource<object>();

            UIThreadHelper.ExecuteOnUIThread(
                    () =>
                    {
                        try
                        {
                            progressMessageViewController.ShowModalProgressWindow();
                            // Ok is offered only after the move, so linkToReport holds the Desktop
                            // path when the folder is opened.
                            if (progressMessageViewController.DialogResult == ButtonTypes.Ok)
                                TryOpenReportFolder(linkToReport);
                            if (progressMessageViewController.DialogResult == ButtonTypes.Cancel)
                                cts.Cancel();
                            tcs.TrySetResult(null);
                        }
                        catch (Exception e)
                        {
                            tcs.TrySetException(e);
                        }

                    });

            return tcs.Task;
        }

        /// <summary>
        /// Moves the file into the current user's Desktop folder under its own file name,
        /// overwriting any existing file, and returns the new path. Example: a report named
        /// diag.zip ends up as Desktop/diag.zip.
        /// </summary>
        private string MoveReportFileToDesktop(string filePath)
        {
            var destinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.GetFileName(filePath));
            FileSystem.MoveFile(filePath, destinationPath, true);
            Logger.Info("Report {0} was moved to {1}", filePath, destinationPath);
            return destinationPath;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// The parameter shadows the field, so the controller passed in is the one configured. The
        /// window shows the spinner and only a Cancel button, and the log line is written from the
        /// calling thread.
        /// </summary>
        private void SetCreatingReportProgressState(ProgressViewController progressMessageViewController)
        {
            UIThreadHelper.ExecuteOnUIThread(() =>
            {
                progressMessageViewController.WindowTitle = CommonResources.ApplicationDisplayName;
                progressMessageViewController.StatusMessage = CreatingReportFile;
                progressMessageViewController.ShowProgressIndicator = true;
                progressMessageViewController.MessageBoxButtons = ButtonTypes.Cancel;
            });

            Logger.Info("Creating diagnostic report for user-requested report submission");
        }

        /// <summary>
        /// Uploads the report and turns the progress window into a result message. On success the
        /// local file is deleted and the report ID is shown for support. On failure, unless the
        /// token was cancelled, the file is moved to the Desktop, the message names it and its
        /// folder is opened.
        /// </summary>
        private void TrySendReportWithProgressShowing(DiagnosticReportFileInfo fileInfo, CancellationToken cancellationToken)
        {
            // Posted asynchronously so the upload starts without waiting on the UI thread. The
            // size is shown in MB with one decimal: 5,242,880 bytes / 1,048,576 = 5.0, formatted
            // per the current culture.
            UIThreadHelper.ExecuteAsyncOnUIThread(() =>
            {
                progressMessageViewController.StatusMessage = string.Format("Sending diagnostic report ({0:n1} MB)", fileInfo.Size / (1024.0 * 1024.0));
            });

            if (TryUploadReport(fileInfo, cancellationToken))
            {
                // The local copy is removed once the upload succeeded.
                FileSystem.DeleteFile(fileInfo.FullPath, false);

                UIThreadHelper.ExecuteOnUIThread(() =>
                {
                    progressMessageViewController.ShowProgressIndicator = false;
                    progressMessageViewController.MessageBoxButtons = ButtonTypes.Ok;
                    progressMessageViewController.StatusMessage = string.Format("Diagnostic report sent. "
                        +"Report ID: {0}. You can provide this number to technical support.", fileInfo.ID);
                });
            }
            else
            {
                // When the user cancelled, a failed upload leaves the file where it is and the
                // window text unchanged.
                if (!cancellationToken.IsCancellationRequested)
                {
                   var reportPath = MoveReportFileToDesktop(fileInfo.FullPath);

                   UIThreadHelper.ExecuteOnUIThread(() =>
                   {
                       progressMessageViewController.StatusMessage = "Uploading report falied. Copying to desktop.";
                       progressMessageViewController.ShowProgressIndicator = false;
                       progressMessageViewController.StatusMessage = string.Format("Diagnostic report could not be sent. \r\n"
                                                                    + "You can try providing report file to the support team. \r\n"
                                                                    + "It is located on desktop: \r\n{0}", Path.GetFileName(reportPath));
                       progressMessageViewController.MessageBoxButtons = ButtonTypes.Ok;
                   });
                   
                   TryOpenReportFolder(reportPath);

                }
            }
        }

        /// <summary>
        /// Opens the folder containing reportPath with the macOS open command; the process handle
        /// is disposed without waiting for the command to exit. Failures are logged and shown in an
        /// error dialog rather than thrown.
        /// </summary>
        private void TryOpenReportFolder(string reportPath)
        {
            try
            {
                using (System.Diagnostics.Process.Start("/usr/bin/open", QuoteArgument(Path.GetDirectoryName(reportPath))))
                {
                }
            }
            catch(Exception e)
            {
                Logger.Error(e, "Unable to open folder. An error occured.");
                dialogManager.ShowDialog("Could not open report folder.", DialogType.Error);
            }
        }

        /// <summary>
        /// Wraps the value in double quotes as one command-line argument. Backslashes are doubled
        /// before quotes are escaped, so the backslashes added for quotes are not doubled again.
        /// Example: a"b\c becomes "a\"b\\c", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var escaped = (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            return "\"" + escaped + "\"";
        }
        #endregion
    }
}
