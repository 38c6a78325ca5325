/*
 * Moves an item on the server. The move counts as done only once the local view of the server has
 * reached the revision the move produced. On success, CompleteItemActivity compares the
 * filespace's current revision with the task's MovedInRevision under the item manager's write
 * lock. If that revision is already applied, the activity completes at once. Otherwise a
 * self-removing ItemChanged listener completes it when the revision arrives. Failed or other
 * states pass straight to the base completion.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server
{
    using System;

    using NLog;

    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Common.Threading;
    using Sync.Desktop.Core.Engine.Impl.Tasks;
    using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.StateMachine;

    public class MoveServerItemRule : ItemRule<IItem, ItemDto, MoveServerItemTask>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.Move; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.TransferringMoveToServer; }
        }

        protected override MoveServerItemTask GetTask(ISyncEngineContext context, ItemDto item)
        {
            return new MoveServerItemTask(item, this.ItemState, context.ItemManager, context.StorageServiceClient);
        }

        protected override void CompleteItemActivity(ISyncEngineContext context, Guid itemId, ItemActivityState activityState, MoveServerItemTask task)
        {
            // Only a completed move waits for the server revision. Any other state is passed on
            // unchanged.
            if (activityState == ItemActivityState.Completed)
            {
                using (context.ItemManager.AcquireLock(LockMode.Write))
                {
                    // A folder with a LinkPath is tracked against the current user's filespace.
                    // Every other item uses its own ServerFileSpacePath.
                    var filespace = task.ItemToProcess is FolderDto && (task.ItemToProcess as FolderDto).LinkPath != null
                        ? context.ItemManager.GetCurrentUserFileSpace().ServerFileSpacePath
                        : task.ItemToProcess.ServerFileSpacePath;

                    var currentRevision = context.ItemManager.GetServerFileSpaceRevision(filespace);
                    
                    // For example, with MovedInRevision 42, a current revision of 42 or more
                    // completes the activity here, while 40 falls through to the listener.
                    if (currentRevision >= task.MovedInRevision)
                    {
                        // Revision already applied
                        Logger.Debug("Completing server move (event received before rule completion)");
                        base.CompleteItemActivity(context, itemId, ItemActivityState.Completed, task);
                    }
                    else
                    {
                        // Still not applied, wait for event and then complete
                        Logger.Debug("Move will be completed after processing server event with revision {0} for filespace '{1}'", task.MovedInRevision, filespace);

                        // The handler is first declared as null so that the lambda can refer to
                        // itself and unsubscribe.
                        EventHandler<ItemChangedEventArgs> itemManagerChangeListener = null;
                        itemManagerChangeListener = (s, e) =>
                            {
                                // Each item change re-reads the revision. Continuing the example,
                                // a change that reaches 41 does nothing, and one that reaches 42
                                // completes the activity.
                                currentRevision = context.ItemManager.GetServerFileSpaceRevision(filespace);

                                if (currentRevision >= task.MovedInRevision)
                                {
                                    Logger.Debug("Completing server move (event received after rule completion)");
                                    base.CompleteItemActivity(context, itemId, ItemActivityState.Completed, task);
                                    // Unsubscribing after completion keeps later item changes from
                                    // completing the same activity again.
                                    context.ItemManager.ItemChanged -= itemManagerChangeListener;
                                }
                            };
                        context.ItemManager.ItemChanged += itemManagerChangeListener;
                    }
                }
            }
            else
            {
                base.CompleteItemActivity(context, itemId, activityState, task);
            }
        }
    }
}
