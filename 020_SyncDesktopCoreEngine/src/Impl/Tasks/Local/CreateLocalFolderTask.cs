/*
 * Creates the item's local folder on disk and then queues an indexing request for the new folder.
 * If the parent folder is missing, the work is cancelled rather than letting the file system
 * create the parent chain.
 */
#region Using Directives

using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using NLog;

#endregion

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class CreateLocalFolderTask: LocalItemTask<IFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        public CreateLocalFolderTask(FolderDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem): base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
        }

        protected override void ProcessItem()
        {
            // If parent does not exist, operation will cancel
            if (!FileSystem.FolderExists(ItemToProcess.PathMapping.LocalPath.Parent))
            {
                throw new OperationCanceledException("Cannot create child folder, because parent folder does not exist.");
            }

            FileSystem.CreateFolder(ItemToProcess.PathMapping.LocalPath);

            // The request carries a Folder key for the new path, so the indexer picks up the
            // created folder.
            IndexingRequest = new LocalIndexingRequest(new LocalItemKey(ItemToProcess.PathMapping.LocalPath, FileSystemEntryType.Folder), null);
        }
    }
}
