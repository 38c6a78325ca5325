/*
 * Creates a folder on the server by handing the item's server path and its server file-space path
 * to the file manager. Unlike the local tasks, it derives from ItemTask, takes no file system and
 * sets no indexing request.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Storage;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
    public class CreateServerFolderTask : ItemTask<IFolder, FolderDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        private readonly IFileManager fileManager;

        public CreateServerFolderTask(FolderDto folder, ItemState itemState, IItemManager itemManager, IFileManager fileManager)
            : base(ClassLogger, folder, itemState, itemManager)
        {
            Guard.NotNull(fileManager, "fileManager");

            this.fileManager = fileManager;
        }

        protected override void ProcessItem()
        {
            // The outcome, including failure, rests entirely on the file manager call.
            this.fileManager.CreateFolder(this.ItemToProcess.PathMapping.ServerPath, this.ItemToProcess.ServerFileSpacePath);
        }
    }
}
