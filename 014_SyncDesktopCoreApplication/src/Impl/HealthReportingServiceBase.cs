/*
 * Builds diagnostic report files through IDiagnosticService and then either uploads them through
 * the diagnostic service client or moves them onto the user's desktop. The two public entry points
 * switch on who requested the report and call one of six virtual hooks. By default each hook calls
 * one of two shared helpers with the matching originator, so a subclass can change the handling
 * for a single originator by overriding one hook. Both helpers hand their work to
 * Task.Factory.StartOnAnotherThread. They log and swallow failures but rethrow cancellation. How
 * unhandled exceptions are processed is left to subclasses.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using Sync.Server.WebServices.StorageService.Client.DiagnosticService;

namespace Sync.Desktop.Core.Application.Impl
{
    public abstract class HealthReportingServiceBase : IHealthReportingService
    {
        private readonly Logger logger;
        private readonly IDiagnosticService diagnosticService;
        private readonly IDiagnosticServiceClient diagnosticServiceClient;
        private readonly IFileSystem fileSystem;
        private readonly IConfigurationManager configurationManager;

        protected HealthReportingServiceBase(IDiagnosticService diagnosticService, IDiagnosticServiceClient diagnosticServiceClient, IFileSystem fileSystem, IConfigurationManager configurationManager, Logger logger)
        {
            Guard.NotNull(diagnosticService, "diagnosticService");
            Guard.NotNull(diagnosticServiceClient, "diagnosticServiceClient");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");
            this.diagnosticService = diagnosticService;
            this.diagnosticServiceClient = diagnosticServiceClient;
            this.fileSystem = fileSystem;
            this.configurationManager = configurationManager;
            this.logger = logger;
        }

        protected Logger Logger
        {
            get { return logger; }
        }

        protected IDiagnosticService DiagnosticService
        {
            get { return diagnosticService; }
        }

        protected IDiagnosticServiceClient DiagnosticServiceClient
        {
            get { return diagnosticServiceClient; }
        }

        protected IFileSystem FileSystem
        {
            get { return fileSystem; }
        }

        /// <summary>
        /// Each subclass decides how an unhandled exception is reported. The name implies that the
        /// method does not throw.
        /// </summary>
        public abstract void TryProcessUnhandledException(Exception e);

        /// <summary>
        /// Maps the originator to its upload hook. An enum value outside Server, Client and
        /// Application throws ArgumentOutOfRangeException at once, before any task is created.
        /// </summary>
        public Task SendDiagnosticReportAsync(DiagnosticReportRequestOriginator diagnosticReportRequestOriginator, CancellationToken cancellationToken)
        {
            switch (diagnosticReportRequestOriginator)
            {
                case DiagnosticReportRequestOriginator.Server:
                    return SendServerRequestedDiagnosticReportAsync(cancellationToken);
                case DiagnosticReportRequestOriginator.Client:
                    return SendManuallyRequestedDiagnosticReportAsync(cancellationToken);
                case DiagnosticReportRequestOriginator.Application:
                    return SendApplicationRequestedDiagnosticReportAsync(cancellationToken);
                default:
                    throw new ArgumentOutOfRangeException("diagnosticReportRequestOriginator", diagnosticReportRequestOriginator, null);
            }
        }

        /// <summary>
        /// Same dispatch as SendDiagnosticReportAsync, but the hooks it reaches save the report on
        /// the desktop instead of uploading it.
        /// </summary>
        public Task CreateDiagnosticReportAsync(DiagnosticReportRequestOriginator diagnosticReportRequestOriginator, CancellationToken cancellationToken)
        {
            switch (diagnosticReportRequestOriginator)
            {
                case DiagnosticReportRequestOriginator.Server:
                    return CreateServerRequestedDiagnosticReportAsync(cancellationToken);
                case DiagnosticReportRequestOriginator.Client:
                    return CreateManuallyRequestedDiagnosticReportAsync(cancellationToken);
                case DiagnosticReportRequestOriginator.Application:
                    return CreateApplicationRequestedDiagnosticReportAsync(cancellationToken);
                default:
                    throw new ArgumentOutOfRangeException("diagnosticReportRequestOriginator", diagnosticReportRequestOriginator, null);
            }
        }

        /// <summary>
        /// Default upload hooks: each one passes its fixed originator to the shared upload helper.
        /// </summary>
        protected virtual Task SendServerRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            return CreateDiagnosticReportAndSendToDiagnosticServiceAsync(DiagnosticReportRequestOriginator.Server, cancellationToken);
        }

        protected virtual Task SendManuallyRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            return CreateDiagnosticReportAndSendToDiagnosticServiceAsync(DiagnosticReportRequestOriginator.Client, cancellationToken);
        }

        protected virtual Task SendApplicationRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            return CreateDiagnosticReportAndSendToDiagnosticServiceAsync(DiagnosticReportRequestOriginator.Application, cancellationToken);
        }

        /// <summary>
        /// Default desktop hooks: each one passes its fixed originator to the shared desktop
        /// helper.
        /// </summary>
        protected virtual Task CreateServerRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            return CreateDiagnosticReportFileOnDesktopAsync(DiagnosticReportRequestOriginator.Server, cancellationToken);
        }

        protected virtual Task CreateManuallyRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            return CreateDiagnosticReportFileOnDesktopAsync(DiagnosticReportRequestOriginator.Client, cancellationToken);
        }

        protected virtual Task CreateApplicationRequestedDiagnosticReportAsync(CancellationToken cancellationToken)
        {
            return CreateDiagnosticReportFileOnDesktopAsync(DiagnosticReportRequestOriginator.Application, cancellationToken);
        }

        /// <summary>
        /// The report file is created with the marker chosen for the originator, uploaded, and
        /// deleted locally only after a successful upload. If the upload fails, the method logs a
        /// warning and returns, so the file stays where it was created. Failures other than
        /// cancellation are logged, and the returned task still completes normally, so callers
        /// cannot tell from the task whether the send failed.
        /// </summary>
        protected Task CreateDiagnosticReportAndSendToDiagnosticServiceAsync(DiagnosticReportRequestOriginator originator, CancellationToken cancellationToken)
        {
            logger.Info("Preparing to send {0}-requested diagnostic report", originator);
            return Task.Factory.StartOnAnotherThread(() =>
            {
                try
                {
                    // The caller's token is honoured only while the report file is being built.
                    DiagnosticReportFileInfo reportFile = diagnosticService.CreateReportFile(DiagnosticReportMarkers.GetByOriginator(originator), cancellationToken);
                    logger.Info("{0}-requested Diagnostic report file created. Preparing to upload '{1}'", originator, reportFile);
                    // The upload gets CancellationToken.None, so once the file exists the caller's
                    // token cannot stop the upload.
                    if (!TryUploadReport(reportFile, CancellationToken.None))
                    {
                        logger.Warn("Failed to upload {0}-requested diagnostic report '{1}'", originator, reportFile);
                        return;
                    }
                    logger.Info("Report uploaded '{0}'", reportFile);
                    // The existence check avoids calling DeleteFile when the file is already gone.
                    if (fileSystem.FileExists(reportFile.FullPath))
                    {
                        fileSystem.DeleteFile(reportFile.FullPath, false);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    logger.Error(e, "Failed to send {0}-requested diagnostic report", originator);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Creates the report file and then moves it to the desktop. Errors are logged and
        /// swallowed and cancellation is rethrown, the same as in the upload helper.
        /// </summary>
        protected Task CreateDiagnosticReportFileOnDesktopAsync(DiagnosticReportRequestOriginator originator, CancellationToken cancellationToken)
        {
            logger.Info("Preparing to create {0}-requested diagnostic report", originator);
            return Task.Factory.StartOnAnotherThread(() =>
                {
                    try
                    {
                        DiagnosticReportFileInfo reportFile = diagnosticService.CreateReportFile(DiagnosticReportMarkers.GetByOriginator(originator), cancellationToken);
                        logger.Info("{0}-requested Diagnostic report file created. Moving to desktop '{1}'", originator, reportFile);
                        MoveReportFileToDesktop(reportFile);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Failed to create {0}-requested diagnostic report", originator);
                    }
                }, cancellationToken);
        }

        /// <summary>
        /// Exposes the static upload helper to subclasses, filling in this instance's client, file
        /// system and configuration.
        /// </summary>
        protected bool TryUploadReport(DiagnosticReportFileInfo reportFile, CancellationToken cancellationToken)
        {
            return DiagnosticReportCreationHelper.TryUploadReport(diagnosticServiceClient, fileSystem, configurationManager, reportFile, cancellationToken);
        }

        /// <summary>
        /// Keeps the report's file name but changes its folder. For example, a report at
        /// /tmp/x/report.zip is moved to &lt;Desktop&gt;/report.zip. The desktop folder is looked
        /// up on each call.
        /// </summary>
        private string MoveReportFileToDesktop(DiagnosticReportFileInfo reportFile)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string diagnosticFileOnDesktopPath = Path.Combine(desktopPath, Path.GetFileName(reportFile.FullPath));
            fileSystem.MoveFile(reportFile.FullPath, diagnosticFileOnDesktopPath, true);
            Logger.Info("Placed diagnostic report file on the desktop - '{0}'.", diagnosticFileOnDesktopPath);
            return diagnosticFileOnDesktopPath;
        }
    }
}
