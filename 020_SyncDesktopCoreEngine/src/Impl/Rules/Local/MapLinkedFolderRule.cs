/*
 * Binds a linked folder on the local side. The LinkFolder activity type and
 * OperationBindLinkedFolderOnLocal state tag the work. GetTask builds a MapLinkedFolderTask from
 * the item manager and the file system.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class MapLinkedFolderRule : LocalItemRule<ILinkedFolder, FolderDto, MapLinkedFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.LinkFolder; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationBindLinkedFolderOnLocal; }
        }

        protected override MapLinkedFolderTask GetTask(ISyncEngineContext context, FolderDto folder)
        {
            // Completion, including any indexing request the task sets, follows
            // LocalItemRule.OnTaskCompleted.
            return new MapLinkedFolderTask(folder, this.ItemState, context.ItemManager, context.FileSystem);
        }
    }
}
