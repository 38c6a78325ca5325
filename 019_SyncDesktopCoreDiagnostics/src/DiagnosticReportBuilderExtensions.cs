/*
 * Fluent helpers that let callers assemble a diagnostic report by chaining calls on an
 * IDiagnosticReportBuilder. Each method builds one concrete provider from the Impl namespace with
 * the given arguments, registers it through AddDiagnosticProvider and returns the same builder, so
 * calls can be chained. The providers run later, during Build, in the order these calls were made.
 * Each one writes its files into the same temporary report folder.
 */
using System.Collections.Generic;
using Sync.Desktop.Core.Diagnostics.Impl;

namespace Sync.Desktop.Core.Diagnostics
{
	public static class DiagnosticReportBuilderExtensions
	{
		/// <summary>
		/// Packs the text of every state provider into a zip named fileName plus ".zip", for
		/// example AppState.txt.zip.
		/// </summary>
		public static IDiagnosticReportBuilder IncludeAppState(this IDiagnosticReportBuilder diagnosticReportBuilder,
			IEnumerable<IDiagnosticStateProvider> diagnosticStateProviders, string fileName = "AppState.txt")
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new AppStateDiagnosticProvider(diagnosticStateProviders, fileName));
		}

		public static IDiagnosticReportBuilder IncludeFileListing(this IDiagnosticReportBuilder diagnosticReportBuilder,
			string folderPath, string fileName)
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new FileListingDiagnosticProvider(folderPath, fileName));
		}

		/// <summary>
		/// Copies the matching files, keeping their relative subfolders, under a folder called
		/// nameInReportFolder inside the report.
		/// </summary>
		public static IDiagnosticReportBuilder IncludeFilesFromFolder(this IDiagnosticReportBuilder diagnosticReportBuilder,
			string folderPath, IEnumerable<string> extensions, string nameInReportFolder)
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new FolderFilesDiagnosticProvider(folderPath, extensions, nameInReportFolder));
		}

		public static IDiagnosticReportBuilder IncludeRegistryInfo(this IDiagnosticReportBuilder diagnosticReportBuilder,
			IEnumerable<string> branchesToExport, string fileName = "RegDump.txt")
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new RegistryInfoDiagnosticProvider(
				branchesToExport, fileName));
		}

		/// <summary>
		/// Uses the same default SystemInfo.txt as IncludeMacSystemInfo, so adding both with
		/// defaults makes the later provider overwrite the earlier file.
		/// </summary>
		public static IDiagnosticReportBuilder IncludeWindowsSystemInfo(this IDiagnosticReportBuilder diagnosticReportBuilder,
			string fileName = "SystemInfo.txt")
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new WindowsSystemInfoDiagnosticProvider(fileName));
		}

		public static IDiagnosticReportBuilder IncludeMacSystemInfo(this IDiagnosticReportBuilder diagnosticReportBuilder,
			string fileName = "SystemInfo.txt")
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new MacSystemInfoDiagnosticProvider(fileName));
		}

		public static IDiagnosticReportBuilder IncludeMacPluginkitInfo(this IDiagnosticReportBuilder diagnosticReportBuilder,
			string fileName = "Pluginkit.txt")
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new MacPluginkitDiagnosticProvider(fileName));
		}

		public static IDiagnosticReportBuilder IncludeApplicationVersionInfo(this IDiagnosticReportBuilder diagnosticReportBuilder)
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new ApplicationVersionDiagnosticProvider());
		}

		/// <summary>
		/// Takes no file name: it always writes Win-Application.log and Win-System.log.
		/// </summary>
		public static IDiagnosticReportBuilder IncludeWindowsLogs(this IDiagnosticReportBuilder diagnosticReportBuilder)
		{
			return diagnosticReportBuilder.AddDiagnosticProvider(new WindowsEventLogDiagnosticProvider());
		}
	}
}
