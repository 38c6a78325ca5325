/*
 * Deletes the server-side link behind a linked folder through the sharing manager. The call
 * receives the link path and the folder's server path. It also receives the server file-space path
 * of the ServerSync top-level folder and a true flag.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Storage;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
    public class UnlinkFolderTask : ItemTask<ILinkedFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        private readonly ISharingManager sharingManager;

        public UnlinkFolderTask(FolderDto folder, ItemState itemState, IItemManager itemManager, ISharingManager sharingManager)
            : base(ClassLogger, folder, itemState, itemManager)
        {
            Guard.NotNull(sharingManager, "sharingManager");

            this.sharingManager = sharingManager;

            // Added at construction so the task's log messages can carry the link path.
            AddLogMessageProperty("LinkPath", folder.LinkPath);
        }

        protected override void ProcessItem()
        {
            this.sharingManager.DeleteLink(this.ItemToProcess.LinkPath, this.ItemToProcess.PathMapping.ServerPath, this.ItemManager.GetTopLevelFolder(TopLevelFoldersName.ServerSync).ServerFileSpacePath, true);
        }
    }
}
