/*
 * Deletes local items in batches and sends them to the local recycle bin. StartItemActivities has
 * the item manager start delete activities and return the affected items, and GetTask wraps that
 * array in one DeleteLocalItemsTask. HandleDeleteResult takes one item's DeleteResult and queues a
 * shallow re-index of that item's local path. The item's activity is closed only when that
 * indexing reports back.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks;
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Extensions;
    using Sync.Desktop.Core.Items.Indexing;
    using Sync.Desktop.Core.Items.StateMachine;

    public class DeleteLocalItemsRule : DeleteItemsRule<DeleteLocalItemsTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.Delete; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.TransferringToLocalRecycleBin; }
        }

        protected override ItemDto[] StartItemActivities(ISyncEngineContext context, int maxItemCount)
        {
            // The start info carries the activity type, the current time and ActivityRetryDelay.
            // maxItemCount goes straight to the item manager, which picks the items.
            return context.ItemManager.StartLocalDeleteActivity(new ItemActivityStartInfo(this.ActivityType, context.TimeService.GetCurrentTime(), ActivityRetryDelay), maxItemCount);
        }

        protected override DeleteLocalItemsTask GetTask(ISyncEngineContext context, ItemDto[] items)
        {
            return new DeleteLocalItemsTask(
                items,
                context.ItemManager,
                context.FileSystem,
                context.FileSystemEntryFilter,
                context.SyncIssuesTrackingService);
        }

        protected override void HandleDeleteResult(ISyncEngineContext context, DeleteResult deleteResult)
        {
            var localPath = deleteResult.Item.PathMapping.LocalPath;
            // The entry type comes from the item record rather than from the disk, where the path
            // may no longer exist after the delete.
            var entryType = deleteResult.Item.GetFileSystemEntryType();

            // Shallow depth indexes the entry at this path itself, so the index can pick up what
            // the delete changed.
            var indexingRequest = new LocalIndexingRequest(
                new LocalItemKey(localPath, entryType),
                IndexingDepth.Shallow);

            indexingRequest.IndexingCompleted += (o, args) => 
            {
                // Completed only when both the delete and the indexing succeeded. For example, a
                // successful delete whose indexing fails still ends as Error.
                this.CompleteItemActivity(context, deleteResult.Item.ID, deleteResult.Successfull && args.Successfull ? ItemActivityState.Completed : ItemActivityState.Error);
            };

            // The handler is attached before the request is enqueued, so a completion raised once
            // the queue takes the request has a listener.
            context.LocalIndexingRequestQueue.Enqueue(indexingRequest);
        }
    }
}
