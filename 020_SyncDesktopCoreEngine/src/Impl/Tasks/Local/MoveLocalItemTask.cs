/*
 * Moves or renames a local file or folder from its current mapped path to the pending target path.
 * It then queues a move indexing request that links the new location to the old one. Folders and
 * files use separate file system calls, and file moves refuse to overwrite an existing target.
 */
#region Using Directives

using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;

#endregion

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class MoveLocalItemTask: LocalItemTask<IItem, ItemDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        public MoveLocalItemTask(ItemDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem) : base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
            // Uses a null-conditional read so that building the log property does not throw when
            // no move is pending. ProcessItem itself reads PendingMoveTo directly.
            AddLogMessageProperty("NewPath", item.PendingMoveTo?.LocalPath);
        }

        protected override void ProcessItem()
        {
            // The entry type decides both which move call is used and the type in the indexing
            // key.
            var fileSystemEntryType = ItemToProcess.GetFileSystemEntryType();

            if (fileSystemEntryType == FileSystemEntryType.Folder)
            {
                FileSystem.MoveFolder(ItemToProcess.PathMapping.LocalPath, ItemToProcess.PendingMoveTo.LocalPath);
            }
            else
            {
                // Setting overwrite option to false, so it is prevented to overwrite an existing file, because the event for the deletion
                // of an existing file has not been received yet.
                FileSystem.MoveFile(ItemToProcess.PathMapping.LocalPath, ItemToProcess.PendingMoveTo.LocalPath, false);
            }

            // The key uses the new path, while the old path is passed separately so the index can
            // relate the moved entry to its previous location.
            IndexingRequest = new LocalMoveIndexingRequest(new LocalItemKey(ItemToProcess.PendingMoveTo.LocalPath, fileSystemEntryType), ItemToProcess.PathMapping.LocalPath, null);
        }
    }
}
