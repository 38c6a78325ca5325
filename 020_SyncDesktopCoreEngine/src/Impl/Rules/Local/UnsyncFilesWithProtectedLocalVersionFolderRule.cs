/*
 * Stops syncing files in a folder whose local version is protected. The rule tags the work with
 * its own activity type and state. GetTask builds the task with the time service, the awaiter and
 * the sync issues tracking service, and LocalItemRule handles completion.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class UnsyncFilesWithProtectedLocalVersionFolderRule : LocalItemRule<IFolder, FolderDto, UnsyncFilesWithProtectedLocalVersionFolderTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.StopSyncingFilesInProtectedFolder; }
        }

        protected override ItemState ItemState 
        {
            get { return ItemState.OperationStopSyncingProtectedFolderFiles; }
        }

        protected override UnsyncFilesWithProtectedLocalVersionFolderTask GetTask(ISyncEngineContext context, FolderDto item)
        {
            // The issues tracking service lets the task report the files it stops syncing as
            // issues.
            return new UnsyncFilesWithProtectedLocalVersionFolderTask(item, this.ItemState, context.ItemManager, context.FileSystem, context.TimeService, context.Awaiter, context.SyncIssuesTrackingService);
        }
    }
}
