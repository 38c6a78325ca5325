/*
 * Maps a linked folder to its local path, under the item manager's write lock. It reuses an
 * existing local folder or creates one, then records the folder's creation date and alternate name
 * against the server path. Finally it asks indexing to scan the folder's subfolders.
 */
using System.IO;
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public class MapLinkedFolderTask : LocalItemTask<ILinkedFolder, FolderDto>
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		public MapLinkedFolderTask(
			FolderDto folder,
			ItemState itemState,
			IItemManager itemManager,
			IFileSystem fileSystem)
			: base(ClassLogger, folder, itemState, itemManager, fileSystem)
		{
			// Immediate completion means the activity does not wait for the indexing request
			// below.
			ActivityCompletionTime = ActivityCompletionTime.Immediate;
			AddLogMessageProperty("LinkPath", folder.LinkPath);
		}

		protected override void ProcessItem()
		{
			LocalPath localPath = ItemToProcess.PathMapping.LocalPath;

			using (ItemManager.AcquireLock(LockMode.Write))
			{
				CheckConditions();

				// A file at the target path blocks the mapping. The file is queued for indexing
				// before the throw, so the caller can still pick up the request.
				if (FileSystem.FileExists(localPath))
				{
					IndexingRequest = new LocalIndexingRequest(new LocalItemKey(localPath, FileSystemEntryType.File));

					throw new SyncEngineException("Local item already exists.");
				}

				if (FileSystem.FolderExists(localPath))
				{
					Logger.Debug("Mapping '{0}' to existing local folder '{1}'", ItemToProcess.LinkPath, localPath);
				}
				else
				{
					FileSystem.CreateFolder(localPath);
				}

				FolderInfo folderInfo = FileSystem.GetFolderInfo(localPath);
				// This also covers a folder that disappeared between the create or exists check
				// and this read.
				if (folderInfo == null)
				{
					throw new SyncEngineException("Cannot get folder info.");
				}

				ItemManager.MapLinkedFolder(
					ItemToProcess.PathMapping.ServerPath,
					new FolderMetadata(folderInfo.CreationDate, folderInfo.AlternateName));

				// SubfoldersOnly limits this indexing request to the folder's subfolders.
				IndexingRequest = new LocalIndexingRequest(new LocalItemKey(localPath, FileSystemEntryType.Folder),
					IndexingDepth.SubfoldersOnly);
			}
		}
	}
}
