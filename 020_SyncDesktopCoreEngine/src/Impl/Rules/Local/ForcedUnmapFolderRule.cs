/*
 * Forces the unmapping of a folder. The ForcedUnmapFolder activity type and
 * OperationForcedUnmapFolder state tag the work. GetTask builds a ForcedUnmapFolderTask from only
 * the item manager and the file system.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class ForcedUnmapFolderRule : LocalItemRule<IFolder, FolderDto, ForcedUnmapFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.ForcedUnmapFolder; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationForcedUnmapFolder; }
        }

        protected override ForcedUnmapFolderTask GetTask(ISyncEngineContext context, FolderDto folder)
        {
            // Any indexing request the task leaves behind is enqueued by
            // LocalItemRule.OnTaskCompleted, which also completes the activity.
            return new ForcedUnmapFolderTask(folder, this.ItemState, context.ItemManager, context.FileSystem);
        }
    }
}
