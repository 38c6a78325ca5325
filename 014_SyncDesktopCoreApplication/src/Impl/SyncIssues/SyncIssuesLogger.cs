/*
 * Writes a plain-text report of the sync issues currently tracked, one line per issue, either to a
 * given path or to a new timestamped file in the application folder. The tracking service supplies
 * the issues, the solution manager supplies the wording of each problem and its suggested fix, and
 * the file-system abstraction opens the file. The path that was written is returned so callers can
 * find the report.
 */
using System;
using System.IO;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;

namespace Sync.Desktop.Core.Application.Impl.SyncIssues
{
    public class SyncIssuesLogger : ISyncIssuesLogger
    {
        private readonly IApplicationSettingsManager settingsManager;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;
        private readonly ISyncIssueSolutionManager syncIssueSolutionManager;
        private readonly IFileSystem fileSystem;

        public SyncIssuesLogger(IApplicationSettingsManager settingsManager, ISyncIssuesTrackingService syncIssuesTrackingService, ISyncIssueSolutionManager syncIssueSolutionManager, IFileSystem fileSystem)
        {
            Guard.NotNull(settingsManager, "settingsManager");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(syncIssueSolutionManager, "syncIssueSolutionManager");
            Guard.NotNull(fileSystem, "fileSystem");

            this.settingsManager = settingsManager;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
            this.syncIssueSolutionManager = syncIssueSolutionManager;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// A null path selects a timestamped file in the application folder. FileMode.Create
        /// truncates any file already at the target. The path actually used is returned on every
        /// exit.
        /// </summary>
        public string SaveCurrentIssuesReportToFile(string path = null)
        {
            string targetPath = path ?? GetLogFileTargetPath();

            // Issues are read before the file is opened, and the same result serves both the
            // emptiness check and the loop.
            var syncIssues = syncIssuesTrackingService.GetSyncIssues().Materialize();
            using (var stream = fileSystem.OpenFile(targetPath, FileMode.Create))
            using (var sw = new StreamWriter(stream))
            {
                // An empty list still produces a file, holding one line. The early return inside
                // the using blocks still disposes the writer and stream.
                if (!syncIssues.Any())
                {
                    sw.WriteLine("No sync issues detected");
                    return targetPath;
                }

                foreach (var syncIssue in syncIssues)
                {
                    // Issue types without an affected item use the shorter line, which omits the
                    // item.
                    if (!syncIssue.IssueType.HasAffectedItem())
                    {
                        sw.WriteLine("{0}. Possible solution is {1}",
                            syncIssueSolutionManager.GetWordingForProblem(syncIssue), syncIssueSolutionManager.GetSolutionWordingForProblem(syncIssue));
                        continue;
                    }

                    sw.WriteLine("Sync issue {0} detected for {1}. Possible solution is {2}",
                        syncIssueSolutionManager.GetWordingForProblem(syncIssue), syncIssue.AffectedItem, syncIssueSolutionManager.GetSolutionWordingForProblem(syncIssue));
                }

            }

            return targetPath;
        }

        private string GetLogFileTargetPath()
        {
            // The sortable "s" format yields yyyy-MM-ddTHH:mm:ss in UTC. Colons are replaced with
            // dashes because they are not valid in Windows file names, giving
            // SyncIssuesList_yyyy-MM-ddTHH-mm-ss.txt.
            return Path.Combine(settingsManager.GetSettings().ApplicationFolderPath,
                string.Format("SyncIssuesList_{0}.txt", DateTime.UtcNow.ToString("s").Replace(":", "-")));
        }
    }
}
