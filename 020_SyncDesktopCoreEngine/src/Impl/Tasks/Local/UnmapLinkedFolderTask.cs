/*
 * Removes a linked folder's local content and unmaps the link. All steps run under a read lock on
 * the item manager. First it finds every item in the ShouldUnmap state under the link's server
 * path and deletes them through DeleteHelper. Then it asks the item manager to unmap the server
 * path and queues indexing of the local folder with its contents.
 */
#region Using Directives

using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Items.StateMachine;

#endregion

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class UnmapLinkedFolderTask: LocalItemTask<ILinkedFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystemEntryFilter fileSystemEntryFilter;

        public UnmapLinkedFolderTask(FolderDto folder, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem, 
            IFileSystemEntryFilter fileSystemEntryFilter)
            : base(ClassLogger, folder, itemState, itemManager, fileSystem)
        {
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");

            this.fileSystemEntryFilter = fileSystemEntryFilter;

            // Sets ActivityCompletionTime to Immediate, the same setting
            // ResolveVersionConflictTask uses.
            ActivityCompletionTime = ActivityCompletionTime.Immediate;

            AddLogMessageProperty("LinkPath", folder.LinkPath);
        }

        protected override void ProcessItem()
        {
            // Deleting, unmapping and creating the indexing request all run inside one lock scope,
            // released when the using block ends.
            using (ItemManager.AcquireLock(LockMode.Read))
            {
                DeleteLocalItems();

                // Runs after the deletions, whatever their per-item results, since the
                // DeleteResult array is not checked.
                ItemManager.UnmapLinkedFolder(ItemToProcess.PathMapping.ServerPath);

                // WithContents asks for the folder and everything below it to be indexed, so files
                // that could not be deleted are picked up again.
                IndexingRequest = new LocalIndexingRequest(
                    new LocalItemKey(ItemToProcess.PathMapping.LocalPath, FileSystemEntryType.Folder),
                    IndexingDepth.WithContents, null);
            }
        }

        private void DeleteLocalItems()
        {
            // Only items already marked ShouldUnmap are selected. TraversalDirection.Both is
            // passed to the query builder together with the linked folder's server path.
            IItemQueryWithOptions<IItem> query =
                ItemQueries.Create<IItem>()
                           .Where(item => item.State == ItemState.ShouldUnmap)
                           .WithOptions()
                           .FileSpacePath(ItemToProcess.PathMapping.ServerPath)
                           .Traverse(TraversalDirection.Both)
                           .Build();

            ItemDto[] itemsToDelete = ItemManager.FindItems(query);

            var deleteHelper = new DeleteHelper(FileSystem, fileSystemEntryFilter);
            // Items are deleted in the order FindItems returns them. DeleteHelper only skips
            // parents of failed children when the children come first in that order.
            deleteHelper.DeleteItems(itemsToDelete);
        }
    }
}
