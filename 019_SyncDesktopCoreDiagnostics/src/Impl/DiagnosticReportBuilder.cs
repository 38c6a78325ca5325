/*
 * Runs the registered providers into a fresh temporary folder, zips that folder into an archive in
 * the system temp directory, and then deletes the folder. Providers run in the order they were
 * added. Cancellation is checked before each provider and again before compressing. An
 * OperationCanceledException or any provider exception escapes Build only after the finally block
 * has removed the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ionic.Zip;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	public class DiagnosticReportBuilder : IDiagnosticReportBuilder
	{
		private static readonly string NamePrefix = CommonResources.ApplicationName + "DiagnosticReport";
		private readonly List<IDiagnosticProvider> diagnosticProviders = new List<IDiagnosticProvider>();
		private readonly Logger logger = LogManager.GetLogger(typeof (DiagnosticReportBuilder).FullName);

		public IDiagnosticReportBuilder AddDiagnosticProvider(IDiagnosticProvider diagnosticProvider)
		{
			diagnosticProviders.Add(diagnosticProvider);
			return this;
		}

		public DiagnosticReportFileInfo Build(string markerTag, CancellationToken cancellationToken)
		{
			// Random.Next's upper bound is exclusive, so the ID ranges from 10000 to 99998 and
			// always has five digits.
			string id = new Random().Next(10000, 99999).ToString("D5");
			// The sortable "s" format contains colons, which are not valid in Windows file names,
			// so they become dashes, giving yyyy-MM-ddTHH-mm-ss.
			string datePart = DateTime.UtcNow.ToString("s").Replace(":", "-");
			string tempReportRoot = Path.Combine(Path.GetTempPath(), NamePrefix);
			if (!Directory.Exists(tempReportRoot))
			{
				Directory.CreateDirectory(tempReportRoot);
			}
			tempReportRoot = Path.Combine(tempReportRoot, datePart);
			if (!Directory.Exists(tempReportRoot))
			{
				Directory.CreateDirectory(tempReportRoot);
			}

			// The archive name joins the prefix, marker tag, timestamp and ID with dots. The
			// archive sits next to the temp folder, not inside it, so it survives the folder's
			// deletion.
			string tempAchieveFilePath = Path.Combine(Path.GetTempPath(),
				String.Format("{0}.{1}.{2}.{3}.zip", NamePrefix, markerTag, datePart, id));

			logger.Info("Creating diagnostic report '{0}'. Application version: {1}", tempAchieveFilePath,
				typeof (DiagnosticReportBuilder).Assembly.GetName().Version);

			try
			{
			// Collect diag info
			foreach (IDiagnosticProvider provider in diagnosticProviders)
			{
				cancellationToken.ThrowIfCancellationRequested();
				logger.Debug("Collecting info using '{0}'", provider);
				provider.CreateDiagnosticFiles(tempReportRoot);
			}

			// Zip     
			cancellationToken.ThrowIfCancellationRequested();
		    logger.Info("Compressing report...");
			using (var compressor = new ZipFile(System.Text.Encoding.UTF8))
			{
			    compressor.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                // Skip leaves out files that cannot be read instead of failing the save, and -1
                // disables parallel deflate.
                compressor.ZipErrorAction = ZipErrorAction.Skip;
                compressor.UseZip64WhenSaving = Zip64Option.AsNecessary;
                compressor.ParallelDeflateThreshold = -1;
				compressor.AddDirectory(tempReportRoot);
				compressor.Save(tempAchieveFilePath);
			}
			}
			finally
			{
			try
			{
				Directory.Delete(tempReportRoot, true);
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Cannot delete temp diagnostics folder.");
			}
			}

			logger.Info("Diagnostic report created: '{0}'.", tempAchieveFilePath);
			long size = new FileInfo(tempAchieveFilePath).Length;

			return new DiagnosticReportFileInfo(tempAchieveFilePath, id, size);
		}
	}
}
