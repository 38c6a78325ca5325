/*
 * Unlinks a linked folder on the server. GetTask builds an UnlinkFolderTask from the item manager
 * and the sharing manager. Because it derives from ItemRule, there is no local indexing step.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class UnlinkFolderRule : ItemRule<ILinkedFolder, FolderDto, UnlinkFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.UnlinkFolder; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.TransferringUnlinkFolderToServer; }
        }

        protected override UnlinkFolderTask GetTask(ISyncEngineContext context, FolderDto folder)
        {
            // The sharing manager, not a storage client, carries out the unlink.
            return new UnlinkFolderTask(folder, this.ItemState, context.ItemManager, context.SharingManager);
        }
    }
}
