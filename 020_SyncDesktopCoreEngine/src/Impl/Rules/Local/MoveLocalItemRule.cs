/*
 * Moves an item on the local disk, for any item kind. The work is recorded under the Rename
 * activity type and the OperationMovingLocally state. GetTask builds a MoveLocalItemTask from the
 * item manager and the file system.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class MoveLocalItemRule : LocalItemRule<IItem, ItemDto, MoveLocalItemTask>
    {
        protected override ItemActivityType ActivityType
        {
            // Local moves are reported as Rename activities; no separate move type is used here.
            get { return ItemActivityType.Rename; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationMovingLocally; }
        }

        protected override MoveLocalItemTask GetTask(ISyncEngineContext context, ItemDto item)
        {
            return new MoveLocalItemTask(item, this.ItemState, context.ItemManager, context.FileSystem);
        }
    }
}
