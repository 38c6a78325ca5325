/*
 * Shared completion logic for rules whose tasks change the local disk. When a task finishes,
 * OnTaskCompleted enqueues any indexing request the task produced. Depending on the task's
 * ActivityCompletionTime, it then completes the item activity either at once or when that indexing
 * reports its result. Subclasses supply the activity type, item state and task factory declared by
 * ItemRule.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using NLog;

    using Sync.Desktop.Core.Common.Tasks;
    using Sync.Desktop.Core.Engine.Impl.Tasks;
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.Extensions;
    using Sync.Desktop.Core.Items.Indexing;

    /// <summary>
    /// ILocalItemTask supplies the IndexingRequest, ActivityCompletionTime, Status and ItemID that
    /// OnTaskCompleted reads.
    /// </summary>
    public abstract class LocalItemRule<TItem, TItemDto, TTask> : ItemRule<TItem, TItemDto, TTask>
        where TItem : class, IItem
        where TItemDto : ItemDto
        where TTask : class, ILocalItemTask
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override void OnTaskCompleted(ISyncEngineContext context, TTask task, TItemDto item)
        {
            var activityCompletionTime = task.ActivityCompletionTime;

            if (task.IndexingRequest != null)
            {
                // With OnIndexingResult, the activity stays open until the indexing of the task's
                // changes finishes.
                if (activityCompletionTime == ActivityCompletionTime.OnIndexingResult)
                {
                    Logger.Trace(
                        "Subscribing for indexing completed event. ItemId: {0}",
                        task.ItemID);
                    task.IndexingRequest.IndexingCompleted += (sender, args) =>
                        {
                            // A failed indexing turns the activity into Error whatever the task's
                            // own status. On success, the task Status is mapped to an activity
                            // state.
                            var activityState = args.Successfull 
                                ? task.Status.ToItemActivityState() 
                                : ItemActivityState.Error;

                            this.CompleteItemActivity(context, task.ItemID, activityState, task);
                        };
                }

                // The request is marked for immediate processing and enqueued in every completion
                // mode, not only when the activity waits for it.
                task.IndexingRequest.IsShouldBeProcessedImmediately = true;
                context.LocalIndexingRequestQueue.Enqueue(task.IndexingRequest);
            }

            // Covers Immediate, and OnIndexingResult with no request, where no indexing event
            // would ever arrive to finish the activity. Other completion-time values complete
            // nothing in this method.
            if (activityCompletionTime == ActivityCompletionTime.Immediate || 
                (activityCompletionTime == ActivityCompletionTime.OnIndexingResult && 
                task.IndexingRequest == null))
            {
                this.CompleteItemActivity(context, task.ItemID, task.Status.ToItemActivityState(), task);
            }
        }
    }
}
