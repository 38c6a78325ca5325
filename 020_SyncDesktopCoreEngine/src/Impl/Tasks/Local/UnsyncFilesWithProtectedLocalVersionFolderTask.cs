/*
 * Moves files out of a folder into a newly created folder and reports a name conflict. The files
 * moved are those whose local version is protected and whose sync is explicitly disabled. The item
 * manager derives the new folder's path from the folder's own path. Within one NoInterrupt lock,
 * ProcessItem collects those files, picks a free folder path, creates it, unmaps each file locally
 * with the local revision persisted, and moves the file in without overwrite. It then sets an
 * indexing request for the new folder. The sync issue is reported after the lock is released.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using System;
using System.Linq;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class UnsyncFilesWithProtectedLocalVersionFolderTask : LocalItemTask<IFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        private readonly ITimeService timeService;
        private readonly IAwaiter awaiter;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;
        private static readonly TimeSpan GetNextNameDelay = TimeSpan.FromMilliseconds(100);

        public UnsyncFilesWithProtectedLocalVersionFolderTask(FolderDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem, ITimeService timeService, IAwaiter awaiter, ISyncIssuesTrackingService syncIssuesTrackingService)
            : base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(awaiter, "awaiter");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

            this.timeService = timeService;
            this.awaiter = awaiter;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        #region Overrides

        protected override void ProcessItem()
        {
            LocalPath folderPath = this.ItemToProcess.PathMapping.LocalPath;

            using (this.ItemManager.AcquireLock(LockMode.NoInterrupt))
            {
                // Keeps only files whose sync is explicitly disabled, materialised so the list
                // stays fixed while files are unmapped and moved.
                FileDto[] filesWithProtectedLocalVersion = this.ItemManager.FindFilesWithProtectedLocalVersion(this.ItemToProcess.GetLocalKey()).Where(x => x.IsSyncExplicitlyDisabled).ToArray();

                if (filesWithProtectedLocalVersion.Length == 0)
                {
                    // With no such files nothing is created, moved or reported; the task ends by
                    // cancellation.
                    throw new OperationCanceledException("No unsynced files with protected local version found");
                }

                // A do-while: a new name is always requested before the first existence test, so
                // the folder's own path is never reused; it repeats while the candidate exists,
                // pausing 100 ms per round.
                do
                {
                    folderPath = this.ItemManager.GetNextAvailablePath(folderPath, FileSystemEntryType.Folder);

                    this.awaiter.Await(GetNextNameDelay, this.timeService, this.CancellationToken);
                } while (this.FileSystem.FileSystemEntryExists(folderPath));

                // Rechecked after the waits and before anything is created on disk.
                this.CheckConditions();
                this.FileSystem.CreateFolder(folderPath);

                foreach (var fileWithProtectedLocalVersion in filesWithProtectedLocalVersion)
                {
                    // Each file is unmapped before it is moved, persisting the item manager's
                    // current local revision.
                    this.ItemManager.UnmapItemLocally(fileWithProtectedLocalVersion.GetLocalKey(), this.ItemManager.GetLocalRevision(), RevisionUpdateOption.PersistLocalRevision);
                    LocalPath filePath = fileWithProtectedLocalVersion.PathMapping.LocalPath;
                    // The file keeps its name; only its parent changes to the new folder.
                    LocalPath targetPath = folderPath.Append(filePath.Name);
                    this.Logger.Info("Move {0} from '{1}' to '{2}'.", FileSystemEntryType.File, filePath, targetPath);
                    this.FileSystem.MoveFile(filePath, targetPath, overwrite: false);
                }

                // Only the new folder is scheduled for indexing, through the task's
                // IndexingRequest.
                this.IndexingRequest = new LocalIndexingRequest(new LocalItemKey(folderPath, FileSystemEntryType.Folder));
            }

            // Runs outside the lock and uses the folder's mapped paths from the task's item.
            this.syncIssuesTrackingService.ReportSyncIssue(SyncIssueTypes.LocalItemNameConflict, new AffectedItemInfo(this.ItemToProcess.PathMapping.LocalPath, this.ItemToProcess.PathMapping.ServerPath));
        }

        #endregion
    }
}
