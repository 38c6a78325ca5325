/*
 * Extends the shared diagnostic report with the contents of the running app bundle.
 * ConfigureReport keeps the base configuration. It then adds the bundle files matching
 * FileExtensionsToCopy under "ProgFolder", plus a file listing named "ProgFolder.txt".
 */
namespace Sync.Desktop.Mac
{
    using System;

    using Core.Application;
    using Core.Application.Impl;
    using Core.Diagnostics;
    using Core.Common.IO;
    using Core.Configuration;
    using Core.Items;

    using Foundation;

    public class MacTrayDiagnosticService : MonoDiagnosticService
    {
        public MacTrayDiagnosticService(
            IConfigurationManager configurationManager,
            IItemManager itemManager,
            Func<IDiagnosticReportBuilder> getBuilder,
            IFileSystem fileSystem,
            ISyncIssuesLogger syncIssuesLogger)
            : base(
                configurationManager,
                itemManager,
                getBuilder,
                fileSystem,
                syncIssuesLogger)
        {
        }

        protected override void ConfigureReport(IDiagnosticReportBuilder reportBuilder)
        {
            // The base configuration runs first, and the bundle entries are then added to the same
            // builder.
            base.ConfigureReport(reportBuilder);

            // BundlePath is the .app folder itself, so both additions cover the installed program
            // files.
            string path = NSBundle.MainBundle.BundlePath;
            reportBuilder.IncludeFilesFromFolder(path, FileExtensionsToCopy, "ProgFolder");
            reportBuilder.IncludeFileListing(path, "ProgFolder.txt");
        }
    }
}
