/*
 * Extends the base diagnostic report with macOS data. The base configuration runs first. Then the
 * report gets listings of system Library folders, copies of application-support files when that
 * folder exists, and system and pluginkit information.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Application.Impl
{
    public class MonoDiagnosticService : DiagnosticService
    {
        private readonly IFileSystem fileSystem;

        public MonoDiagnosticService(IConfigurationManager configurationManager, IItemManager itemManager, Func<IDiagnosticReportBuilder> getBuilder, IFileSystem fileSystem, ISyncIssuesLogger syncIssuesLogger) :
            base(configurationManager, itemManager, getBuilder, syncIssuesLogger)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            this.fileSystem = fileSystem;
        }

        protected override void ConfigureReport(IDiagnosticReportBuilder reportBuilder)
        {
            base.ConfigureReport(reportBuilder);
            // This is an absolute system-wide path built from the application name; an application
            // named X gives /Library/Application Support/X. The existence check skips both the
            // listing and the file copy when the folder is absent.
            string applicationSupportFolder = string.Format("/Library/Application Support/{0}", CommonResources.ApplicationName);
            if (fileSystem.FolderExists(applicationSupportFolder))
            {
                reportBuilder.IncludeFileListing(applicationSupportFolder, "ApplicationSupport.txt");
                reportBuilder.IncludeFilesFromFolder(applicationSupportFolder, FileExtensionsToCopy, "System-ApplicationSupport");
            }
            // Unlike the application-support folder, these two listings are added without first
            // checking that the folders exist.
            reportBuilder.IncludeFileListing("/Library/ScriptingAdditions", "ScriptingAdditions.txt");
            reportBuilder.IncludeFileListing("/Library/LaunchDaemons", "LaunchDaemons.txt");
            reportBuilder.IncludeMacSystemInfo("SystemInfo.txt");
            reportBuilder.IncludeMacPluginkitInfo("Pluginkit.txt");
        }
    }
}
