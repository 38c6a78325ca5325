/*
 * Runs diagnostic report creation on a background thread and lets callers poll its progress by ID.
 * Each Begin method registers a NotStarted entry in reportInfos under lockObject, starts the
 * worker and returns at once. The worker replaces that entry with new instances as status and
 * result change, and GetDiagnosticReportInfo drops an entry once it has been read in a final
 * status. One path uploads the report and deletes it locally on success, or keeps it in the
 * reports folder on failure; the other only keeps it locally.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using DiagnosticReportInfo = Sync.Desktop.Core.Application.Entities.DiagnosticReportInfo;
using DiagnosticReportStatus = Sync.Desktop.Core.Application.Entities.DiagnosticReportStatus;
using Sync.Server.WebServices.StorageService.Client.DiagnosticService;
using DiagnosticReportCreationResult = Sync.Desktop.Core.Application.Entities.DiagnosticReportCreationResult;

namespace Sync.Desktop.Core.Application.Impl
{
	/// <summary>
	/// Async report generator
	/// </summary>
	public class AsyncDiagnosticReportCreator : IAsyncDiagnosticReportCreator
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private const string ReportsFolderName = "DiagnosticReports";

		private readonly IDiagnosticService diagnosticService;
		private readonly IDiagnosticServiceClient diagnosticServiceClient;
		private readonly IFileSystem fileSystem;
		private readonly IConfigurationManager configurationManager;
		private readonly IApplicationSettingsManager settingsManager;

		private readonly object lockObject = new object();
		/// <summary>
		/// Shared between callers and worker threads; every read and write goes through lockObject,
		/// and entries are replaced whole, never changed in place.
		/// </summary>
		private readonly Dictionary<Guid, DiagnosticReportInfo> reportInfos = new Dictionary<Guid, DiagnosticReportInfo>();

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncDiagnosticReportCreator"/> class.
		/// </summary>
		/// <param name="diagnosticService">diagnostic service</param>
		/// <param name="diagnosticServiceClient">diagnostic service client</param>
		/// <param name="fileSystem">file system</param>
		/// <param name="configurationManager">configuration manager</param>
		/// <param name="settingsManager">settings manager</param>
		public AsyncDiagnosticReportCreator(
			IDiagnosticService diagnosticService,
			IDiagnosticServiceClient diagnosticServiceClient,
			IFileSystem fileSystem,
			IConfigurationManager configurationManager,
			IApplicationSettingsManager settingsManager)
		{
			Guard.NotNull(diagnosticService, "diagnosticService");
			Guard.NotNull(diagnosticServiceClient, "diagnosticServiceClient");
			Guard.NotNull(fileSystem, "fileSystem");
			Guard.NotNull(configurationManager, "configurationManager");
			Guard.NotNull(settingsManager, "settingsManager");

			this.diagnosticService = diagnosticService;
			this.diagnosticServiceClient = diagnosticServiceClient;
			this.configurationManager = configurationManager;
			this.fileSystem = fileSystem;
			this.settingsManager = settingsManager;
		}

		/// <summary>
		/// Begins the report creation and sending.
		/// </summary>
		/// <returns>Metadata for current operation</returns>
		public DiagnosticReportInfo BeginReportCreationAndSending()
		{
			var creationResult = new DiagnosticReportInfo(Guid.NewGuid(), DiagnosticReportStatus.NotStarted, new DiagnosticReportCreationResult());
			// The entry is added before the worker starts because the update methods index the
			// dictionary directly and would throw for a missing ID.
			lock (lockObject)
			{
				reportInfos.Add(creationResult.ID, creationResult);
			}

			Task.Factory.StartOnAnotherThread(() =>
			{
				CreateAndSendReport(creationResult.ID);
			});

			// The returned instance keeps the NotStarted status, since updates store new
			// instances; callers follow progress with GetDiagnosticReportInfo and this ID.
			return creationResult;
		}

		/// <summary>
		/// Begins the report creation without upload
		/// </summary>
		/// <returns>Metadata for current operation</returns>
		public DiagnosticReportInfo BeginReportCreationWithoutUpload()
		{
			var creationResult = new DiagnosticReportInfo(Guid.NewGuid(), DiagnosticReportStatus.NotStarted, new DiagnosticReportCreationResult());
			lock (lockObject)
			{
				reportInfos.Add(creationResult.ID, creationResult);
			}

			Task.Factory.StartOnAnotherThread(() =>
			{
				CreateReportWithoutUpload(creationResult.ID);
			});

			return creationResult;
		}

		/// <summary>
		/// Gets the diagnostic report info.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns>DiagnosticReportInfo for id</returns>
		public DiagnosticReportInfo GetDiagnosticReportInfo(Guid id)
		{
			lock (lockObject)
			{
				if (reportInfos.ContainsKey(id))
				{
					var info = reportInfos[id];
					// Final entries are removed on first read, so a second call for the same ID
					// gets InvalidStatus. The local-only path also ends in Uploaded and is removed
					// the same way.
					if (info.Status == DiagnosticReportStatus.Uploaded || info.Status == DiagnosticReportStatus.NotUploadedBecausOfError)
					{
						reportInfos.Remove(id);
					}
					return info;
				}

				Logger.Warn("Report info for {0} not found", id);
				// An unknown or already removed ID is not an error: a warning is logged and a
				// fresh InvalidStatus entry is returned without being stored.
				return new DiagnosticReportInfo(id, DiagnosticReportStatus.InvalidStatus, new DiagnosticReportCreationResult());
			}
		}

		private void CreateReportWithoutUpload(Guid id)
		{
			UpdateReportStatus(id, DiagnosticReportStatus.CreationStarted);

			DiagnosticReportFileInfo reportFile = null;

			try
			{
				var metadata = DiagnosticReportMarkers.GetByOriginator(DiagnosticReportRequestOriginator.TrayIcon);
				reportFile = diagnosticService.CreateReportFile(metadata, CancellationToken.None);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to create diagnostic report");
				UpdateReportStatus(id, DiagnosticReportStatus.NotUploadedBecausOfError);
				return;
			}

			// Reached only when creation succeeded; the report is moved from where the service
			// left it, and the status is set last so a reader who sees the final status also sees
			// this path.
			UpdateReportStatus(id, TryMoveReportFileToApplicationDataFolder(id, reportFile) ? DiagnosticReportStatus.Uploaded : DiagnosticReportStatus.NotUploadedBecausOfError);
		}

		private void CreateAndSendReport(Guid id)
		{
			UpdateReportStatus(id, DiagnosticReportStatus.CreationStarted);
			DiagnosticReportFileInfo reportFile = null;

			try
			{
				var metadata = DiagnosticReportMarkers.GetByOriginator(DiagnosticReportRequestOriginator.TrayIcon);
				reportFile = diagnosticService.CreateReportFile(metadata, CancellationToken.None);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to create diagnostic report");
				UpdateReportStatus(id, DiagnosticReportStatus.NotUploadedBecausOfError);
				return;
			}

			// Until the upload finishes, the result holds the temporary file path.
			UpdateReportStatus(id, DiagnosticReportStatus.UploadStarted);
			UpdateReportCreationResult(id, new DiagnosticReportCreationResult { LocalPath = reportFile.FullPath });

			if (DiagnosticReportCreationHelper.TryUploadReport(diagnosticServiceClient, fileSystem, configurationManager, reportFile, CancellationToken.None))
			{
				// This result replaces the earlier one, so after a successful upload LocalPath is
				// no longer set and only the server report ID is kept; the local file is then
				// deleted.
				UpdateReportCreationResult(id, new DiagnosticReportCreationResult { ReportId = Convert.ToInt32(reportFile.ID) });
				fileSystem.DeleteFile(reportFile.FullPath, false);
				UpdateReportStatus(id, DiagnosticReportStatus.Uploaded);
				return;
			}

			Logger.Error("Failed to upload report");

			// On upload failure the file is kept in the reports folder, and its new path replaces
			// the temporary one.
			TryMoveReportFileToApplicationDataFolder(id, reportFile);
			UpdateReportStatus(id, DiagnosticReportStatus.NotUploadedBecausOfError);
		}

		private bool TryMoveReportFileToApplicationDataFolder(Guid id, DiagnosticReportFileInfo reportFile)
		{
			string reportPath;
			try
			{
				reportPath = MoveReportFileToApplicationDataFolder(reportFile);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Failed to place diagnostic report file to app data");
				return false;
			}
			UpdateReportCreationResult(id, new DiagnosticReportCreationResult { LocalPath = reportPath });
			return true;
		}

		private void UpdateReportStatus(Guid id, DiagnosticReportStatus status)
		{
			lock (lockObject)
			{
				// Keeps the current creation result; only the status changes. Status and result
				// are separate updates, so a reader may briefly see a new status with the previous
				// result.
				reportInfos[id] = new DiagnosticReportInfo(reportInfos[id].ID, status, reportInfos[id].CreationResult);
			}
		}

		private void UpdateReportCreationResult(Guid id, DiagnosticReportCreationResult result)
		{
			lock (lockObject)
			{
				// Keeps the current status; only the result changes.
				reportInfos[id] = new DiagnosticReportInfo(reportInfos[id].ID, reportInfos[id].Status, result);
			}
		}

		private string MoveReportFileToApplicationDataFolder(DiagnosticReportFileInfo reportFile)
		{
			// For example, ApplicationFolderPath C:\Data and a report file report.zip give
			// C:\Data\DiagnosticReports\report.zip.
			var reportDirectoryPath = System.IO.Path.Combine(settingsManager.GetSettings().ApplicationFolderPath, ReportsFolderName);
			var newReportPath = System.IO.Path.Combine(reportDirectoryPath, System.IO.Path.GetFileName(reportFile.FullPath));

			EnsureReportsFolderExists(reportDirectoryPath);

			fileSystem.MoveFile(reportFile.FullPath, newReportPath, true);
			Logger.Info("Placed diagnostic report file to app data - '{0}'.", newReportPath);

			return newReportPath;
		}

		private void EnsureReportsFolderExists(string reportFolderPath)
		{
			if (!fileSystem.FolderExists(reportFolderPath))
			{
				Logger.Info("Creating report folder {0}", reportFolderPath);
				fileSystem.CreateFolder(reportFolderPath);
			}
		}
	}
}
