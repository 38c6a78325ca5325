/*
 * Adds the current sync-issues report to a diagnostic report folder by having the injected issues
 * logger write CurrentSyncIssues.txt there. Any exception from that write is logged and swallowed.
 */
using System;
using System.IO;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Diagnostics;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues
{
    public class CurrentSyncIssuesDiagnosticProvider : IDiagnosticProvider
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ISyncIssuesLogger syncIssuesLogger;

        public CurrentSyncIssuesDiagnosticProvider(ISyncIssuesLogger syncIssuesLogger)
        {
            this.syncIssuesLogger = syncIssuesLogger;

        }

        public void CreateDiagnosticFiles(string reportFolder)
        {
            Guard.NotNullOrEmpty(reportFolder, "reportFolder");

            // Failures from the issues logger or the file system stop here, so the caller gets no
            // exception and may find no report file.
            try
            {
                syncIssuesLogger.SaveCurrentIssuesReportToFile(Path.Combine(reportFolder, "CurrentSyncIssues.txt"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to collect current sync issues");
            }
        }
    }
}
