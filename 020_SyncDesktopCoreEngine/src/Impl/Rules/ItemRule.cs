/*
 * Runs one sync task per item. It claims up to the scheduler's free slot count of items in
 * ItemState by starting an activity on them, builds a task for each through GetTask and schedules
 * it. When a task finishes, that item's activity is completed with a state derived from the task
 * status. Subclasses supply the activity type, the source state and the task factory, and may
 * change the retry delay.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Rules {
    public abstract class ItemRule<TItem, TItemDto, TTask> : SyncEngineRule where TItem : class, IItem where TItemDto : ItemDto where TTask : class, IItemTask {
        protected static readonly TimeSpan DefaultActivityRetryDelay = TimeSpan.FromSeconds(30d);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected abstract ItemActivityType ActivityType { get; }

        protected abstract ItemState ItemState { get; }

        protected virtual TimeSpan ActivityRetryDelay {
            get { return DefaultActivityRetryDelay; }
        }

        protected abstract TTask GetTask(ISyncEngineContext context, TItemDto item);

        /// <summary>
        /// Each item gets its own task, so the free slot count for ItemState is directly the item
        /// limit.
        /// </summary>
        protected override int GetMaxItemCountToProcess(ISyncEngineContext context) {
            return context.SyncTaskScheduler.GetFreeTaskSlotCount(ItemState);
        }

        protected override int Process(ISyncEngineContext context, int maxItemCount) {

            var items = StartItemActivities(context, maxItemCount);

            Logger.Trace("ItemRule: Max Items count {0}, items count {1}", maxItemCount, items.Length);

            foreach (var item in items) {
                Logger.Trace("ItemRule: Process item {0}",item.ToString());

                // The callback runs later, after the task completes, so it is handed its own
                // per-iteration copy of the item.
                var itemCopy = item;
                ScheduleSyncTask(context, GetTask(context, (TItemDto)item), task => {
                    OnTaskCompleted(context, (TTask)task, (TItemDto)itemCopy);
                });
            }

            // The count of started items is returned, not the count of finished tasks.
            return items.Length;
        }

        protected virtual void OnTaskCompleted(ISyncEngineContext context, TTask task, TItemDto item) {
            // The activity to complete is chosen by task.ItemID, not by the item passed in.
            CompleteItemActivity(context, task.ItemID, task.Status.ToItemActivityState(), task);
        }

        protected virtual ItemDto[] StartItemActivities(ISyncEngineContext context, int maxItemCount) {
            // The activity start time is the context's current time, and ActivityRetryDelay
            // travels with it to the item manager.
            return context.ItemManager.StartActivity<TItem>(ItemState, maxItemCount,
                        new ItemActivityStartInfo(ActivityType,
                            context.TimeService.GetCurrentTime(), ActivityRetryDelay));
        }

        protected virtual void CompleteItemActivity(ISyncEngineContext context, Guid itemId, ItemActivityState activityState, TTask task) {
            context.ItemManager.CompleteActivity(itemId, new ItemActivityCompletionInfo(ActivityType, activityState, context.TimeService.GetCurrentTime()));
        }
    }
}
