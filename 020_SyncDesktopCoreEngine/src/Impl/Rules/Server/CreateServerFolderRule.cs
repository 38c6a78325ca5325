/*
 * Creates a folder on the server. Because it derives from ItemRule rather than LocalItemRule, no
 * local indexing step follows the task. GetTask builds a CreateServerFolderTask from the item
 * manager and the file manager.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class CreateServerFolderRule : ItemRule<IFolder, FolderDto, CreateServerFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.CreateFolder; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.TransferringFolderToServer; }
        }

        protected override CreateServerFolderTask GetTask(ISyncEngineContext context, FolderDto folder)
        {
            // The file manager is the only outside service the task gets; it is not handed the
            // file system.
            return new CreateServerFolderTask(folder, this.ItemState, context.ItemManager, context.FileManager);
        }
    }
}
