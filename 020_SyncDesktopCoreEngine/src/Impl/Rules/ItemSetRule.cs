/*
 * Handles a set of items with a single sync task. It starts an activity on up to maxItemCount
 * items in ItemState and builds one task for the whole array. Once that task completes, it
 * completes each item's activity with the state derived from the task status. Subclasses choose
 * the activity type, source state and task, and may override the retry delay or completion
 * handling.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules {
    using Sync.Common.Contracts;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Engine.Impl.Tasks;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;
    using System;
    using System.Linq;

    public abstract class ItemSetRule<TTask> : SyncEngineRule where TTask : class, ISyncTask {
        private static readonly TimeSpan DefaultActivityRetryDelay = TimeSpan.FromSeconds(30d);

        protected abstract ItemActivityType ActivityType { get; }

        protected abstract ItemState ItemState { get; }

        protected virtual TimeSpan ActivityRetryDelay {
            get { return DefaultActivityRetryDelay; }
        }
        
        protected abstract TTask GetTask(ISyncEngineContext context, ItemDto[] items);

        protected override int Process(ISyncEngineContext context, int maxItemCount) {
            // SyncEngineRule.Process already skips a limit of exactly zero, so only a negative
            // limit reaches and fails this guard.
            Guard.Requires(maxItemCount > 0, "maxItemCount", "maxItemCount > 0");

            var items = StartItemActivities(context, maxItemCount);
            // No task is scheduled for an empty batch, and 0 is returned.
            if (items.Any()) {
                ScheduleSyncTask(context, GetTask(context, items), task => {
                    // The same array given to GetTask is captured, so completion covers exactly
                    // the items that were started.
                    OnTaskCompleted(context, (TTask)task, items);
                });
            }

            return items.Length;
        }

        protected virtual ItemDto[] StartItemActivities(ISyncEngineContext context, int maxItemCount) {
            // Items are requested as IItem, so unlike ItemRule no narrower item type is imposed.
            return context.ItemManager.StartActivity<IItem>(ItemState, maxItemCount,
                        new ItemActivityStartInfo(ActivityType,
                            context.TimeService.GetCurrentTime(), ActivityRetryDelay));
        }

        protected virtual void OnTaskCompleted(ISyncEngineContext context, TTask task, ItemDto[] items) {
            foreach (var item in items) {
                CompleteItemActivity(context, item.ID, task.Status.ToItemActivityState());
            }
        }

        protected void CompleteItemActivity(ISyncEngineContext context, Guid itemID, ItemActivityState activityState) {
            context.ItemManager.CompleteActivity(itemID, new ItemActivityCompletionInfo(ActivityType, activityState, context.TimeService.GetCurrentTime()));
        }
    }

}
