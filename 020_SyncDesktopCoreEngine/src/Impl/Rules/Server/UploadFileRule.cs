/*
 * Uploads files to the server. Because it derives from LocalItemRule, any indexing request the
 * task sets is enqueued when the task ends, and completion can wait for it. The overridden
 * CompleteItemActivity closes the activity with the hash the uploaded file is expected to have.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server
{
    using System;

    using Sync.Desktop.Core.Engine.Impl.Rules.Local;
    using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class UploadFileRule : LocalItemRule<IFile, FileDto, UploadFileTask>
    {
        protected override ItemState ItemState
        {
            get { return ItemState.TransferringToServer; }
        }

        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.Upload; }
        }

        protected override UploadFileTask GetTask(ISyncEngineContext context, FileDto file)
        {
            // The task gets the transfer history manager, the engine's upload manager and the
            // local indexing queue alongside the item manager.
            return new UploadFileTask(file, this.ItemState, context.ItemManager, context.FileTransferHistoryManager, context.SyncEngineUploadManager, context.LocalIndexingRequestQueue);
        }

        /// <summary>
        /// The activity state arrives from LocalItemRule.OnTaskCompleted: the task status, or Error
        /// when the indexing it waited on failed.
        /// </summary>
        protected override void CompleteItemActivity(ISyncEngineContext context, Guid itemId, ItemActivityState activityState, UploadFileTask task)
        {
            // The expected hash travels with the completion so that the item manager can record
            // the uploaded content's hash.
            var completionInfo = new ItemActivityCompletionInfo(
                this.ActivityType, 
                activityState, 
                context.TimeService.GetCurrentTime(), 
                task.ExpectedHashOnSuccessfulCompletion);

            context.ItemManager.CompleteActivity(itemId, completionInfo);
        }
    }
}
