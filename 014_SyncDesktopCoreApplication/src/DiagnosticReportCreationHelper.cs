/*
 * Uploads one diagnostic report file to the diagnostic service under a name tagged with the client
 * ID. It reports the outcome as a bool instead of throwing.
 */
using System;
using System.IO;
using System.Threading;

using NLog;

using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using Sync.Server.WebServices.StorageService.Client.DiagnosticService;

namespace Sync.Desktop.Core.Application
{
	public class DiagnosticReportCreationHelper
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public static bool TryUploadReport(IDiagnosticServiceClient diagnosticServiceClient, IFileSystem fileSystem,
			IConfigurationManager configurationManager, DiagnosticReportFileInfo reportFile, CancellationToken cancellationToken)
		{
			Logger.Info("Starting report upload: {0}", reportFile);
			try
			{
				var fileName = Path.GetFileNameWithoutExtension(reportFile.FullPath);
				try
				{
					// Example: report.zip with client ID 42 uploads as report.42.zip; if the ID
					// cannot be read, the name stays report.zip.
					fileName = fileName + "." + configurationManager.CurrentConfiguration.Client.ClientID;
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Cannot determine client id");
				}
				fileName += Path.GetExtension(reportFile.FullPath);
				using (var inputStream = fileSystem.OpenFile(reportFile.FullPath, FileMode.Open))
				{
					diagnosticServiceClient.UploadDiagnosticReport(fileName, inputStream, cancellationToken);
				}
				Logger.Info("Report uploaded '{0}'", fileName);
				return true;
			}
			catch (Exception ex)
			{
				// Any failure, including cancellation through the token, ends here and yields
				// false.
				Logger.Warn(ex, "Failed to upload report");
				return false;
			}
		}
	}
}
