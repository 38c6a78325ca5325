/*
 * Deletes items on the server in batches into the server recycle bin. StartItemActivities starts
 * the delete activities through the item manager, and GetTask wraps the returned items in one
 * DeleteServerItemsTask that uses the storage and metadata service clients. HandleDeleteResult
 * closes each item's activity straight from its result.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server
{
    using Sync.Desktop.Core.Engine.Impl.Tasks;
    using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class DeleteServerItemsRule : DeleteItemsRule<DeleteServerItemsTask>
    {
        protected override ItemActivityType ActivityType
        {
            // Server deletes are recorded under the UnlinkFolder activity type.
            get { return ItemActivityType.UnlinkFolder; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.TransferringToServerRecycleBin; }
        }

        protected override ItemDto[] StartItemActivities(ISyncEngineContext context, int maxItemCount)
        {
            // The item manager's call takes no count, so the number of items returned is set by
            // the item manager, not by maxItemCount.
            return context.ItemManager.StartServerDeleteActivity(new ItemActivityStartInfo(this.ActivityType, context.TimeService.GetCurrentTime(), ActivityRetryDelay));
        }

        protected override DeleteServerItemsTask GetTask(ISyncEngineContext context, ItemDto[] items)
        {
            return new DeleteServerItemsTask(
                items,
                context.ItemManager,
                context.StorageServiceClient,
                context.MetadataServiceClient,
                context.TimeService,
                context.Awaiter);
        }

        protected override void HandleDeleteResult(ISyncEngineContext context, DeleteResult deleteResult)
        {
            // Unlike the local delete, no re-index is needed here, so the result maps directly to
            // Completed or Error.
            this.CompleteItemActivity(context, deleteResult.Item.ID, deleteResult.Successfull ? ItemActivityState.Completed : ItemActivityState.Error);
        }
    }
}
