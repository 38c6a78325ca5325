/*
 * Unbinds a linked folder on the local side. GetTask builds an UnmapLinkedFolderTask from the item
 * manager, the file system and the file system entry filter. LocalItemRule.OnTaskCompleted then
 * completes the activity.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class UnmapLinkedFolderRule : LocalItemRule<ILinkedFolder, FolderDto, UnmapLinkedFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            // The work is recorded as a Delete activity, the same type DeleteLocalItemsRule uses.
            get { return ItemActivityType.Delete; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationUnbindingLinkedFolderOnLocal; }
        }

        protected override UnmapLinkedFolderTask GetTask(ISyncEngineContext context, FolderDto folder)
        {
            return new UnmapLinkedFolderTask(folder, this.ItemState, context.ItemManager, context.FileSystem, context.FileSystemEntryFilter);
        }
    }
}
