/*
 * Removes a folder's local mapping without setting a new revision, then asks indexing to scan that
 * local folder again.
 */
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public class ForcedUnmapFolderTask : LocalItemTask<IFolder, FolderDto>
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		public ForcedUnmapFolderTask(FolderDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem)
			: base(ClassLogger, item, itemState, itemManager, fileSystem)
		{
		}

		protected override void ProcessItem()
		{
			LocalItemKey key = new LocalItemKey(ItemToProcess.PathMapping.LocalPath, FileSystemEntryType.Folder);
			// The current local revision is passed, but DoNotSetRevision is given with it. The
			// lookup key is built from the folder's local path with the Folder entry type.
			ItemManager.UnmapItemLocally(key, ItemManager.GetLocalRevision(), RevisionUpdateOption.DoNotSetRevision);

			IndexingRequest = new LocalIndexingRequest(new LocalItemKey(ItemToProcess.PathMapping.LocalPath, FileSystemEntryType.Folder));
		}
	}
}
