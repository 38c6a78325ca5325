/*
 * Removes a folder's local mapping and the application-data folder kept for that mapping.
 * ProcessItem reads the mapping's local path, then takes a NoInterrupt lock on the item manager.
 * Under that lock it rechecks conditions, removes the mapping from the item manager and has the
 * application-data manager drop its folder for the same path. The CheckLocalCondition override
 * turns a missing mapping into a SyncEngineException.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class RemoveMappingTask : LocalItemTask<IFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        private readonly IMappingApplicationDataManager mappingApplicationDataManager;

        public RemoveMappingTask(FolderDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem, IMappingApplicationDataManager mappingApplicationDataManager)
            : base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
            Guard.NotNull(mappingApplicationDataManager, "mappingApplicationDataManager");

            this.mappingApplicationDataManager = mappingApplicationDataManager;
        }

        #region Overrides

        protected override void ProcessItem()
        {
            // Captured once so both removals below act on the same path.
            LocalPath localPath = this.ItemToProcess.Mapping.LocalPath;

            // The condition check and both removals run inside one lock scope, released when the
            // block ends.
            using (this.ItemManager.AcquireLock(LockMode.NoInterrupt))
            {
                this.CheckConditions();

                ItemManager.RemoveMapping(localPath);
                this.mappingApplicationDataManager.RemoveApplicationDataFolderFromMapping(localPath);
            }
        }

        protected override void CheckLocalCondition()
        {
            // The message names the server path because there is no local mapping to name.
            if (this.ItemToProcess.Mapping == null)
            {
                throw new SyncEngineException(string.Format("Item '{0}' has no local mapping.", this.ItemToProcess.PathMapping.ServerPath));
            }
        }

        #endregion
    }
}
