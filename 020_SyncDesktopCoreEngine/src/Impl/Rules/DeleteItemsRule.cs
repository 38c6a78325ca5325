/*
 * Batches items waiting for deletion into one task of up to 100 items. When the task finishes,
 * either every requested item's activity is completed with the task status, or each per-item
 * delete result goes to the subclass.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules {
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Engine.Impl.Tasks;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;

    public abstract class DeleteItemsRule<TTask> : ItemSetRule<TTask> where TTask : DeleteItemsTask {
        private const int MaxItems = 100;

        protected override int GetMaxItemCountToProcess(ISyncEngineContext context) {
            var freeTaskSlotCount = context.SyncTaskScheduler.GetFreeTaskSlotCount(ItemState);

            // Any free slot allows a full batch of 100. Zero or fewer free slots yield 0, which
            // makes SyncEngineRule.Process skip the rule entirely.
            return freeTaskSlotCount <= 0 ? 0 : MaxItems;
        }

        protected abstract void HandleDeleteResult(ISyncEngineContext context, DeleteResult deleteResult);

        protected override void OnTaskCompleted(ISyncEngineContext context, TTask task, ItemDto[] items) {
            // A failed task, or one without results, gives no per-item outcome, so every item in
            // ItemsToDelete is completed with the task's own status.
            if (task.Status == Common.Tasks.TaskStatus.Failed || task.DeleteResults == null) {
                task.ItemsToDelete.ForEach(item => {
                    CompleteItemActivity(context, item.ID, task.Status.ToItemActivityState());
                });
            } else {
                // Otherwise the subclass decides per result what happens to each item.
                task.DeleteResults.ForEach(deleteResult => {
                    HandleDeleteResult(context, deleteResult);
                });
            }
        }
    }
}
