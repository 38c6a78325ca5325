/*
 * Resolves version conflicts on files. GetTask builds a ResolveVersionConflictTask that also gets
 * the entry filter, the time service, the awaiter and the configuration manager. The overridden
 * CompleteItemActivity closes the activity with the hash the task expects once it has succeeded.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class ResolveVersionConflictRule : LocalItemRule<IFile, FileDto, ResolveVersionConflictTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.ResolveVersionConflict; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationResolvingVersionConflict; }
        }

        protected override ResolveVersionConflictTask GetTask(ISyncEngineContext context, FileDto file)
        {
            return new ResolveVersionConflictTask(
                file, 
                this.ItemState, 
                context.ItemManager, 
                context.FileSystem,
                context.FileSystemEntryFilter,
                context.TimeService, 
                context.Awaiter, 
                context.ConfigurationManager);
        }

        /// <summary>
        /// Replaces the default completion. The activity state still comes from
        /// LocalItemRule.OnTaskCompleted, either right away or after indexing.
        /// </summary>
        protected override void CompleteItemActivity(ISyncEngineContext context, System.Guid itemId, ItemActivityState activityState, ResolveVersionConflictTask task)
        {
            // The completion info carries the activity type, the resulting state, the current time
            // and the task's expected hash. This lets the item manager record what the file should
            // hash to.
            var completionInfo = new ItemActivityCompletionInfo(
                this.ActivityType,
                activityState,
                context.TimeService.GetCurrentTime(),
                task.ExpectedHashOnSuccessfullCompletion);

            context.ItemManager.CompleteActivity(itemId, completionInfo);
        }
   }
}
