/*
 * Removes a folder's mapping. The RemoveMapping activity and OperationRemoveMapping state tag the
 * work. GetTask builds a RemoveMappingTask with the same dependencies as PrepareMappedFolderTask,
 * including the mapping application-data manager.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class RemoveMappingRule : LocalItemRule<IFolder, FolderDto, RemoveMappingTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.RemoveMapping; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationRemoveMapping; }
        }

        protected override RemoveMappingTask GetTask(ISyncEngineContext context, FolderDto item)
        {
            // Completion is left to LocalItemRule.OnTaskCompleted, so any indexing request the
            // task sets is enqueued there.
            return new RemoveMappingTask(
                item, this.ItemState, context.ItemManager, context.FileSystem, context.MappingApplicationDataManager);
        }
    }
}
