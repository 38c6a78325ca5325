/*
 * Resolves name conflicts one item at a time. GetMaxItemCountToProcess allows one item only when
 * the scheduler has a free slot for this state. StartItemActivities asks the item manager for a
 * single conflicting item. GetTask wraps that item in a ResolveNameConflictTask.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class ResolveNameConflictRule : LocalItemRule<IItem, ItemDto, ResolveNameConflictTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.ResolveNameConflict; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationResolvingNameConflict; }
        }

        protected override int GetMaxItemCountToProcess(ISyncEngineContext context)
        {
            // Caps the batch at one. For example, three free slots give 1 and zero free slots give
            // 0.
            return context.SyncTaskScheduler.GetFreeTaskSlotCount(this.ItemState) > 0 ? 1 : 0;
        }

        protected override ItemDto[] StartItemActivities(ISyncEngineContext context, int maxItemCount)
        {
            // maxItemCount is not used here; the item manager's call always yields at most one
            // item.
            var item = context.ItemManager.StartResolveNameConflictActivity(context.TimeService.GetCurrentTime(), ActivityRetryDelay);

            if (item == null)
            {
                // No pending conflict gives an empty batch rather than null.
                return new ItemDto[0];
            }

            return new[] { item };
        }

        protected override ResolveNameConflictTask GetTask(ISyncEngineContext context, ItemDto item)
        {
            // Unlike the other tasks built in these rules, this task gets no ItemState argument.
            return new ResolveNameConflictTask(
                item,
                context.ItemManager,
                context.FileSystem,
                context.TimeService,
                context.Awaiter,
                context.SyncIssuesTrackingService);
        }
    }
}
