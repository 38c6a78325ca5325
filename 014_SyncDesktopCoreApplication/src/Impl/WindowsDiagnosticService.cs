/*
 * Extends the base diagnostic report with Windows details: system info, the program folder's files
 * and listing, Windows logs, and the files and listing of the shared application data folder.
 */
using System;

using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Items;

using IOPath = System.IO.Path;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Application.Impl
{
	public class WindowsDiagnosticService : DiagnosticService
	{
		/// <summary>Initializes a new instance of the <see cref="WindowsDiagnosticService" /> class.</summary>
		/// <param name="configurationManager">The configuration manager.</param>
		/// <param name="itemManager">The item manager.</param>
		/// <param name="getBuilder">Delegate for getting default report builder.</param>
		/// <param name="syncIssuesLogger">Sync issues logger</param>
		public WindowsDiagnosticService(IConfigurationManager configurationManager, IItemManager itemManager, Func<IDiagnosticReportBuilder> getBuilder, ISyncIssuesLogger syncIssuesLogger) :
			base(configurationManager, itemManager, getBuilder, syncIssuesLogger) { }

		/// <summary>Configures report builder</summary>
		/// <param name="reportBuilder">Report builder</param>
		protected override void ConfigureReport(IDiagnosticReportBuilder reportBuilder)
		{
			// The base configuration is applied first and these Windows entries are added after
			// it.
			base.ConfigureReport(reportBuilder);

			// The parent of the assembly's folder; for an assembly in C:\App\bin this is
			// C:\App\bin\.., which Combine does not collapse.
			var folderWithProgram = IOPath.Combine(IOPath.GetDirectoryName(GetType().Assembly.Location), "..");
			reportBuilder.IncludeWindowsSystemInfo("SystemInfo.txt");
			reportBuilder.IncludeFilesFromFolder(folderWithProgram, FileExtensionsToCopy, "ProgFolder");
			reportBuilder.IncludeFileListing(folderWithProgram, "ProgFolder.txt");

			reportBuilder.IncludeWindowsLogs();

			// The machine-wide application data folder plus the application name from the
			// resources, so the files come from the shared folder rather than the user's.
			var commonAppDataFolder = IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			                                                             CommonResources.ApplicationName);
			reportBuilder.IncludeFilesFromFolder(commonAppDataFolder, FileExtensionsToCopy, "Common-AppData");
			reportBuilder.IncludeFileListing(commonAppDataFolder, "Common-AppData.txt");
		}
	}
}
