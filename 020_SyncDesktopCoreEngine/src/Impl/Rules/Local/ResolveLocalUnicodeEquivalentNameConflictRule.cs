/*
 * Resolves local name conflicts between names that are Unicode-equivalent, for any item kind. The
 * rule tags the work with its own activity type and state. GetTask builds a task that also gets
 * the time service, the awaiter and the sync issues tracking service.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class ResolveLocalUnicodeEquivalentNameConflictRule : LocalItemRule<IItem, ItemDto, ResolveLocalUnicodeEquivalentNameConflictTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.ResolveLocalUnicodeEquivalentNameConflict; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationResolvingLocalUnicodeEquivalentNameConflict; }
        }

        protected override ResolveLocalUnicodeEquivalentNameConflictTask GetTask(ISyncEngineContext context, ItemDto item)
        {
            // The time service and awaiter let the task time its waits. The issues tracking
            // service lets it record problems it cannot resolve by itself.
            return new ResolveLocalUnicodeEquivalentNameConflictTask(
                item, 
                this.ItemState, 
                context.ItemManager, 
                context.FileSystem, 
                context.TimeService, 
                context.Awaiter, 
                context.SyncIssuesTrackingService);
        }
    }
}
