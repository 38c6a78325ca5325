/*
 * Prepares the local folder for a mapping, under the item manager's write lock. If the folder is
 * missing, the task creates it; if it cannot be created or its info can't be read, the mapping is
 * removed and the task ends. A linked folder is then mapped against its server path with the
 * folder's real metadata. Any other folder gets default metadata without a revision update. In
 * both cases the mapping is marked as prepared first, and its application data folder is prepared
 * last.
 */
using System.IO;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class PrepareMappedFolderTask : LocalItemTask<IFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private readonly IMappingApplicationDataManager mappingApplicationDataManager;

        public PrepareMappedFolderTask(FolderDto item,
            ItemState itemState,
            IItemManager itemManager,
            IFileSystem fileSystem,
            IMappingApplicationDataManager mappingApplicationDataManager)
            : base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
	        Guard.NotNull(mappingApplicationDataManager, "mappingApplicationDataManager");

	        this.mappingApplicationDataManager = mappingApplicationDataManager;
        }

        protected override void ProcessItem()
        {
            LocalPath localPath = ItemToProcess.PathMapping.LocalPath;

            using (ItemManager.AcquireLock(LockMode.Write))
            {
                CheckConditions();

                // A false result means the mapping has already been removed, so nothing more is
                // done.
                if (!EnsureLocalPathExists(localPath)) return;

				FolderInfo folderInfo = FileSystem.GetFolderInfo(localPath);
				// A folder that exists but whose info can't be read is handled in the same way as
				// a failed create: log the error, remove the mapping and return.
				if (folderInfo == null)
				{
					Logger.Error("No mapping local folder found in {0}", localPath);
					ItemManager.RemoveMapping(localPath);
					return;
				}

                // A non-null LinkPath selects the linked-folder branch. Both branches mark the
                // mapping as prepared before writing metadata.
                if (ItemToProcess.LinkPath != null)
                {
                    ItemManager.MarkMappingAsPrepared(ItemToProcess.PathMapping.LocalPath);
                    ItemManager.MapLinkedFolder(ItemToProcess.PathMapping.ServerPath,
                        new FolderMetadata(folderInfo.CreationDate, folderInfo.AlternateName));
                }
                else
                {
                    ItemManager.MarkMappingAsPrepared(ItemToProcess.PathMapping.LocalPath);
                    ItemManager.SetLocalVersionMetadata(
						ItemToProcess.PathMapping.LocalPath,
						FolderMetadata.Default,
						ItemManager.GetLocalRevision(),
						RevisionUpdateOption.DoNotSetRevision);
                }
				// This runs only when neither early return was taken, still inside the lock.
				mappingApplicationDataManager.PrepareApplicationDataFolderForMapping(ItemToProcess.PathMapping.LocalPath);
            }
        }

        /// <summary>
        /// Returns true if the folder existed or was created. Only an IOException from the create
        /// is caught; it removes the mapping and returns false, and any other exception propagates.
        /// </summary>
        private bool EnsureLocalPathExists(LocalPath localPath)
        {
            if (FileSystem.FolderExists(localPath)) return true;
            try
            {
                FileSystem.CreateFolder(localPath);
                return true;
            }
            catch (IOException)
            {
                Logger.Error("No mapping local folder found in {0}", localPath);
                ItemManager.RemoveMapping(localPath);
                return false;
            }
        }
    }
}
