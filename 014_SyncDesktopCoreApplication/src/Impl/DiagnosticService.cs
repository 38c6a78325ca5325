/*
 * Builds a diagnostic report. Initialize stores the state providers once, and each
 * CreateReportFile call gets a new builder from the factory, fills it through ConfigureReport,
 * then builds the file. The report holds version info, app state, current sync issues, selected
 * application-data files with a listing, and a listing of each mapped folder. Failures while
 * adding files or listings are logged and skipped, so the rest of the report is still built. Until
 * Initialize runs, stateProviders is null, and CreateReportFile passes it on as it is.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Application.Impl.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl
{
    public abstract class DiagnosticService : IDiagnosticService
    {
        /// <summary>
        /// Only files whose extension is in this list are copied from the application data folder
        /// into the report.
        /// </summary>
        protected static readonly string[] FileExtensionsToCopy = { ".log", ".xml", ".txt", ".config", ".db", ".ini", ".aiu" , ".lock"};
        
        protected DiagnosticService(
            IConfigurationManager configurationManager,
            IItemManager itemManager,
            Func<IDiagnosticReportBuilder> getBuilder,
            ISyncIssuesLogger syncIssuesLogger
            )
        {
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(getBuilder, "getBuilder");
            this.configurationManager = configurationManager;
            this.itemManager = itemManager;
            this.getBuilder = getBuilder;
            this.syncIssuesLogger = syncIssuesLogger;
        }

        protected IConfigurationManager ConfigurationManager
        {
            get { return configurationManager; }
        }

        protected bool ShouldIncludeSyncFolderListing
        {
            get { return ConfigurationManager.SyncFolderPath != null; }
        }
        
        public void Initialize(IDiagnosticStateProvider[] providers)
        {
            Guard.NotNull(providers, "providers");
            // A second call throws even when it passes the same array.
            if (stateProviders != null)
            {
                throw new InvalidOperationException("Already initialized");
            }

            stateProviders = providers;
        }

        public DiagnosticReportFileInfo CreateReportFile(string markerTag, CancellationToken cancellationToken)
        {
            // A new builder per call means separate reports share no builder state.
            IDiagnosticReportBuilder builder = getBuilder();
            ConfigureReport(builder);
            return builder.Build(markerTag, cancellationToken); 
        }

        protected virtual void ConfigureReport(IDiagnosticReportBuilder reportBuilder)
        {
            reportBuilder.IncludeApplicationVersionInfo();

            reportBuilder.IncludeAppState(stateProviders, "AppState.txt");

            reportBuilder.AddDiagnosticProvider(new CurrentSyncIssuesDiagnosticProvider(syncIssuesLogger));

            // Errors from the application-data folder are logged here, so the mapping listings
            // below are still added.
            try
            {
                reportBuilder
                    .IncludeFilesFromFolder(
                        ConfigurationManager.ApplicationDataFolderPath,
                        FileExtensionsToCopy,
                        "User-AppData");
                reportBuilder
                    .IncludeFileListing(ConfigurationManager.ApplicationDataFolderPath, "User-AppData.txt");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error while adding files from sync application");
            } 

            try
            {
                // The outer try covers GetMappings failing. The inner try lets the other mappings
                // still be listed when one fails.
                foreach (var mapping in itemManager.GetMappings())
                {
                    try
                    {
                        // The name uses only the last character of LocalPath, so "C:\Data\Docs"
                        // gives "Mapped-Folder-s-Files.txt". An empty LocalPath makes Last()
                        // throw, and the inner catch logs that.
                        reportBuilder
                            .IncludeFileListing(mapping.LocalPath, string.Format("Mapped-Folder-{0}-Files.txt", mapping.LocalPath.Last()));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to add mapping listing");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not add file listing of mapped folders");
            }            
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IConfigurationManager configurationManager;
        private readonly IItemManager itemManager;
        private readonly Func<IDiagnosticReportBuilder> getBuilder;
        private readonly ISyncIssuesLogger syncIssuesLogger;
        /// <summary>
        /// Only Initialize assigns this field.
        /// </summary>
        private IDiagnosticStateProvider[] stateProviders;
    }
}
