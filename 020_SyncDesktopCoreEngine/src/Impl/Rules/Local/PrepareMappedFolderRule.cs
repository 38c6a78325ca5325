/*
 * Prepares a folder that is being mapped. The PrepareMappedFolder activity and
 * OperationPrepareMappedFolder state tag the work. GetTask builds a PrepareMappedFolderTask that
 * also gets the mapping application-data manager.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class PrepareMappedFolderRule : LocalItemRule<IFolder, FolderDto, PrepareMappedFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.PrepareMappedFolder; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationPrepareMappedFolder; }
        }

        protected override PrepareMappedFolderTask GetTask(ISyncEngineContext context, FolderDto item)
        {
            // The mapping application-data manager is the one dependency beyond the item manager
            // and the file system.
            return new PrepareMappedFolderTask(
                item, this.ItemState, context.ItemManager, context.FileSystem, context.MappingApplicationDataManager);
        }
    }
}
