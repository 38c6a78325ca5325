/*
 * Repairs the local path of any item kind, files or folders, since it is typed on IItem and
 * ItemDto. GetTask gives each FixLocalPathTask the file system, supported-paths manager, time
 * service, awaiter and local indexing queue. LocalItemRule.OnTaskCompleted completes the activity.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class FixLocalPathRule : LocalItemRule<IItem, ItemDto, FixLocalPathTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.FixPath; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationFixingLocalPath; }
        }

        protected override FixLocalPathTask GetTask(ISyncEngineContext context, ItemDto item)
        {
            // Besides any IndexingRequest that the base class enqueues after the task, the task
            // also holds the indexing queue and the awaiter itself.
            return new FixLocalPathTask(
                item,
                this.ItemState,
                context.ItemManager,
                context.FileSystem,
                context.SupportedPathsManager,
                context.TimeService,
                context.Awaiter,
                context.LocalIndexingRequestQueue);
        }
    }
}
