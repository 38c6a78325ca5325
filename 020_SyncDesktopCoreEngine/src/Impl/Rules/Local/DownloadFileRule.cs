/*
 * Supplies the file-download parts of a local rule: the download activity type, the queued state
 * handed to each task, and a download task wired to the context's item, transfer-history,
 * download, file-system and sync-issue services. It also overrides activity completion so the
 * recorded result carries a hash.
 */
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

using T =  Sync.Desktop.Core.Engine.Impl.Tasks.Local.DownloadFileTask;
using ItemT = Sync.Desktop.Core.Items.IFile;
using ItemDtoT =  Sync.Desktop.Core.Items.Dto.FileDto;

namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    /// <summary>
    ///     Defines a rule to download file.
    /// </summary>
    public class DownloadFileRule : LocalItemRule<ItemT, ItemDtoT, T>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.FileDownload; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.DownloadQueued; }
        }

        protected override T GetTask(ISyncEngineContext context, FileDto file)
        {
            return new T(file, ItemState, context.ItemManager, context.FileTransferHistoryManager, context.SyncEngineDownloadManager, context.FileSystem, context.SyncIssuesTrackingService);
        }

        /// <summary>
        /// The completion is stamped with the context's time service and takes the expected hash
        /// from the task passed in, so the recorded hash is the one that task finished with.
        /// </summary>
        protected override void CompleteItemActivity(ISyncEngineContext context, System.Guid itemId, ItemActivityState activityState, T task)
        {
            context.ItemManager.CompleteActivity(itemId, new ItemActivityCompletionInfo(ActivityType, activityState, context.TimeService.GetCurrentTime(), task.ExpectedHashOnSuccessfulCompletion));
        }
    }
}
