/*
 * Renames a local file or folder to the path the supported-paths manager gives for it, then asks
 * for both the old and the new path to be re-indexed. ProcessItem takes the item's mapped local
 * path and asks for a fixed path. While that path is taken on disk, it asks the item manager for
 * the next available name, pausing between tries. Only the target's last name segment is handed to
 * the rename call. Both indexing requests go straight onto the shared local indexing queue rather
 * than into the task's own IndexingRequest.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Items.UnsupportedNames;
using System;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class FixLocalPathTask : LocalItemTask<IItem, ItemDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        private readonly ISupportedPathsManager supportedPathsManager;
        private readonly ITimeService timeService;
        private readonly IAwaiter awaiter;
        private readonly ILocalIndexingRequestQueue localIndexingRequestQueue;
        /// <summary>
        /// Pause between successive name probes; each loop round waits this long, with the wait
        /// tied to the task's cancellation token.
        /// </summary>
        private static readonly TimeSpan GetNextNameDelay = TimeSpan.FromMilliseconds(100);

        public FixLocalPathTask(ItemDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem, ISupportedPathsManager supportedPathsManager, ITimeService timeService, IAwaiter awaiter, ILocalIndexingRequestQueue localIndexingRequestQueue)
            : base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
            Guard.NotNull(supportedPathsManager, "supportedPathsManager");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(awaiter, "awaiter");
            Guard.NotNull(localIndexingRequestQueue, "localIndexingRequestQueue");

            this.supportedPathsManager = supportedPathsManager;
            this.timeService = timeService;
            this.awaiter = awaiter;
            this.localIndexingRequestQueue = localIndexingRequestQueue;
        }

        #region Overrides

        protected override void ProcessItem()
        {
            FileSystemEntryType itemType = this.ItemToProcess.GetFileSystemEntryType();
            LocalPath localPath = this.ItemToProcess.PathMapping.LocalPath;

            // The fixed path can still clash with an existing entry, which the loop below
            // resolves.
            LocalPath targetPath = this.supportedPathsManager.GetFixedPath<LocalPath>(localPath);
            // The loop ends only when a candidate does not exist; each new candidate is derived
            // from the previous candidate, not from the original path.
            while (this.FileSystem.FileSystemEntryExists(targetPath))
            {
                targetPath = this.ItemManager.GetNextAvailablePath(targetPath, itemType);

                this.awaiter.Await(GetNextNameDelay, this.timeService, this.CancellationToken);
            }

            this.Logger.Info("Renaming {0} '{1}' to '{2}'.", itemType, localPath, targetPath);
            // Only File goes through RenameFile; every other entry type is renamed as a folder.
            if (itemType == FileSystemEntryType.File)
            {
                this.FileSystem.RenameFile(localPath, targetPath.Name);
            }
            else
            {
                this.FileSystem.RenameFolder(localPath, targetPath.Name);
            }
            // A folder is re-indexed with its whole subtree because every descendant's path moved
            // with it; a file needs only itself.
            IndexingDepth indexingDepth = this.ItemToProcess is FolderDto ? IndexingDepth.FolderAndSubfolders : IndexingDepth.OnlyFile;
            var oldIndexingRequest = new LocalIndexingRequest(new LocalItemKey(localPath, this.ItemToProcess.GetFileSystemEntryType()), indexingDepth);
            var newIndexingRequest = new LocalIndexingRequest(new LocalItemKey(targetPath, this.ItemToProcess.GetFileSystemEntryType()), indexingDepth);
            // Both the vacated old path and the new path are queued, so indexing revisits each
            // side of the rename.
            this.localIndexingRequestQueue.Enqueue(oldIndexingRequest);
            this.localIndexingRequestQueue.Enqueue(newIndexingRequest);
        }

        #endregion
    }
}
