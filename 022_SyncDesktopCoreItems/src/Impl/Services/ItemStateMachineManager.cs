/*
 * Builds one item state machine per item kind from the same shared managers and sends each item to
 * the machine that matches its runtime type. Dispatch tests for a linked folder before a plain
 * folder, and any item that is neither is cast to a file. Recalculation and activity completion
 * use the same dispatch. Sync issues raised by any of the three machines are re-raised through
 * this manager's single SyncIssuesReported event, so subscribers need only one handler.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>Holds the state machines of files, folders and linked folders and runs the one that fits an item.</summary>
    internal class ItemStateMachineManager
    {
        // The state every machine makes its default: a transition to it is always allowed and its rules lead the item to its state.
        private const ItemState DefaultState = ItemState.NotSynced;

        /// <summary>
        /// The three machines are built once in the constructor and reused for every item of their
        /// kind.
        /// </summary>
        private readonly ItemStateMachine<IInternalFile> fileStateMachine;
        private readonly ItemStateMachine<IInternalFolder> folderStateMachine;
        private readonly ItemStateMachine<IInternalLinkedFolder> linkedFolderStateMachine;

        public ItemStateMachineManager(NameConflictManager nameConflictManager, ItemProcessingManager itemProcessingManager, ISelectiveSyncSettingsManager selectiveSyncSettingsManager)
        {
            Guard.NotNull(nameConflictManager, "nameConflictManager");
            Guard.NotNull(itemProcessingManager, "itemProcessingManager");
            Guard.NotNull(selectiveSyncSettingsManager, "selectiveSyncSettingsManager");

            // All builders share the same name conflict and processing managers, so the machines
            // see one set of conflicts and processing queues; files are the only kind built
            // without selective sync settings.
            fileStateMachine = new FileStateMachineBuilder(nameConflictManager, itemProcessingManager).BuildStateMachine();
            folderStateMachine = new FolderStateMachineBuilder(nameConflictManager, itemProcessingManager, selectiveSyncSettingsManager).BuildStateMachine();
            linkedFolderStateMachine = new LinkedFolderStateMachineBuilder(nameConflictManager, itemProcessingManager, selectiveSyncSettingsManager).BuildStateMachine();

            // The handlers are attached for the life of the manager and are never detached.
            fileStateMachine.SyncIssuesReported += OnSyncIssuesReported;
            folderStateMachine.SyncIssuesReported += OnSyncIssuesReported;
            linkedFolderStateMachine.SyncIssuesReported += OnSyncIssuesReported;
        }

        public event EventHandler<SyncIssuesReportedEventArgs> SyncIssuesReported;

        /// <summary>
        /// Asks the matching machine for a transition to DefaultState; the state the item ends in
        /// comes from that machine's rules, not from this method.
        /// </summary>
        public void RecalculateItemState(IInternalItem item)
        {
            Guard.NotNull(item, "item");

            // The linked folder test comes first, so a type that also implements IInternalFolder
            // is still routed to the linked folder machine.
            if (item is IInternalLinkedFolder linkedFolder)
            {
                linkedFolderStateMachine.ExecuteTransition(linkedFolder, DefaultState);
            }
            else if (item is IInternalFolder folder)
            {
                folderStateMachine.ExecuteTransition(folder, DefaultState);
            }
            else
            {
                // Anything that is neither a linked folder nor a folder is cast directly, so an
                // item of any other type throws InvalidCastException here.
                fileStateMachine.ExecuteTransition((IInternalFile)item, DefaultState);
            }
        }

        /// <summary>
        /// Uses the same type dispatch and order as RecalculateItemState to hand a finished
        /// activity's result to the right machine.
        /// </summary>
        public void CompleteActivity(IInternalItem item, ItemActivityCompletionInfo completionInfo)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(completionInfo, "completionInfo");

            if (item is IInternalLinkedFolder linkedFolder)
            {
                linkedFolderStateMachine.CompleteActivity(linkedFolder, completionInfo);
            }
            else if (item is IInternalFolder folder)
            {
                folderStateMachine.CompleteActivity(folder, completionInfo);
            }
            else
            {
                fileStateMachine.CompleteActivity((IInternalFile)item, completionInfo);
            }
        }

        private void OnSyncIssuesReported(object sender, SyncIssuesReportedEventArgs e)
        {
            // Forwards the machine's event arguments unchanged.
            this.RaiseEvent(SyncIssuesReported, e);
        }
    }
}
