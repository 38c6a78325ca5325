/*
 * Builds the state machine that decides what sync work a linked folder needs. NotSynced is the
 * default state, and its rules route the folder by pending moves, mapping state, local and server
 * existence, ignore and policy flags, name conflicts and whether sync is enabled. Most
 * intermediate states wait on in-process checks of the folder, its ancestors or its descendants
 * before reaching a Should state. Some states run an OnEntry handler that changes the folder and
 * then move on unconditionally. OnActivityCompleted updates flags after a completed activity and
 * marks related items for recalculation.
 */
namespace Sync.Desktop.Core.Items.StateMachine
{
    using System;
    using System.Linq;

    using NLog;

    using Sync.Common.Contracts;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Impl.Entities;
    using Sync.Desktop.Core.Items.Impl.Services;
    using Sync.Desktop.Core.Items.Personalization;
    using Sync.Desktop.Core.Items.Extensions;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    /// Supplies the linked-folder rule set to the shared item state machine builder.
    /// </summary>
    internal class LinkedFolderStateMachineBuilder : ItemStateMachineBuilder<IInternalLinkedFolder>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used only by ReenableSyncForLinkedFolder to record that a folder's sync has been enabled
        /// again.
        /// </summary>
        private readonly ISelectiveSyncSettingsManager selectiveSyncSettingsManager;

        public LinkedFolderStateMachineBuilder(NameConflictManager nameConflictManager, ItemProcessingManager itemProcessingManager, ISelectiveSyncSettingsManager selectiveSyncSettingsManager)
            : base(nameConflictManager, itemProcessingManager)
        {
            Guard.NotNull(selectiveSyncSettingsManager, "selectiveSyncSettingsManager");

            this.selectiveSyncSettingsManager = selectiveSyncSettingsManager;
        }

        /// <summary>
        /// SyncDisabled splits on local existence and on whether all server descendants have sync
        /// disabled. For example, a local copy that exists with every server descendant disabled
        /// goes to UnsyncedFolderShouldBeDeleted, while a missing local copy with some descendant
        /// still enabled goes to PartiallySyncedFolderShouldBeCreated. ShouldEnableFolderSync runs
        /// ReenableSyncForLinkedFolder and returns to NotSynced, where the !IsSyncEnabled rule no
        /// longer matches. PartiallySyncedFolderShouldBeMapped maps locally and then passes to
        /// PartiallySyncedFolderShouldBeCreated. That state reaches ShouldMap only once no
        /// descendant is pending server deletion.
        /// </summary>
        public override ItemStateMachine<IInternalLinkedFolder> BuildStateMachine()
        {
            // Each State call opens a state, and the rules and OnEntry handlers below it belong to
            // that state. In NotSynced, a pending move in either direction leads to MoveNeeded. A
            // mapping that is in conflict or ToBeRemoved leads to MappingRemovalNeeded. MoveNeeded
            // picks the side from whichever version is NotMapped, and only when the parent has no
            // pending move of its own. For example, a folder with PendingMoveTo set, a server
            // version that is NotMapped and a parent with no pending move goes to
            // ShouldMoveLocally. RemovalNeeded holds until the folder has no children, no
            // unconfirmed server revision and nothing in process.
            return ItemStateMachine<IInternalLinkedFolder>.GetBuilder(default(ItemState), this.ItemProcessingManager)
                .State(ItemState.NotSynced).MakeCurrentStateDefault()
                    .AddTransitionRule(f => f.PendingMoveTo != null || f.PendingMoveFrom != null, ItemState.MoveNeeded)
                    .AddTransitionRule(f => f.Mapping != null && (f.HasNameConflict || f.Mapping.MappingState == MappingState.ToBeRemoved), ItemState.MappingRemovalNeeded)
                    .AddTransitionRule(f => f.Mapping != null && f.Mapping.MappingState == MappingState.Initial, ItemState.ShouldPrepareMappedFolder)
                    .AddTransitionRule(f => f.LocalVersion.State != ItemVersionState.Exists && f.ServerVersion.State != ItemVersionState.Exists, ItemState.RemovalNeeded)
                    .AddTransitionRule(f => f.LocalPath == null, ItemState.DoesNotNeedSync)
                    .AddTransitionRule(f => f.IsIgnored || f.HasUnsupportedServerPath || !f.DoesMatchPolicy, ItemState.Ignored)
                    .AddTransitionRule(f => f.HasChildrenWithUndeterminedDeletableState, ItemState.Undetermined)
                    .AddTransitionRule(f => f.HasNameConflict && f.ServerVersion.State == ItemVersionState.Exists, ItemState.NameConflictResolveNeeded)
                    .AddTransitionRule(f => f.HasAlternateNameConflict && f.ServerVersion.State == ItemVersionState.Exists, ItemState.AlternateNameConflictResolveNeeded)
                    .AddTransitionRule(f => f.HasUnicodeEquivalentNameConflict && f.ServerVersion.State == ItemVersionState.Exists, ItemState.UnicodeEquivalentNameConflictResolveNeeded)
                    .AddTransitionRule(f => !f.IsSyncEnabled, ItemState.SyncDisabled)
                    .AddTransitionRule(f => f.ServerVersion.State == ItemVersionState.NotMapped, ItemState.NotMapped)
                    .AddTransitionRule(f => f.LocalVersion.State != f.ServerVersion.State, ItemState.NeedSync)
                    .AddUnconditionalTransitionRule(ItemState.ShouldBeMarkedAsSynced)

                .State(ItemState.MappingRemovalNeeded)
                    .AddTransitionRule(f => !f.IsAnyDescendantInProcess, ItemState.ShouldRemoveMapping)

                .State(ItemState.RemovalNeeded)
                    .AddTransitionRule(f => !f.Children.Any() && !f.HasUnconfirmedServerRevision && !f.IsInProcess, ItemState.ShouldBeRemoved)

                .State(ItemState.MoveNeeded)
                    .AddTransitionRule(f => f.PendingMoveTo != null && f.ParentFolder?.PendingMoveTo == null && f.ServerVersion.State == ItemVersionState.NotMapped, ItemState.ShouldMoveLocally)
                    .AddTransitionRule(f => f.PendingMoveTo != null && f.ParentFolder?.PendingMoveTo == null && f.LocalVersion.State == ItemVersionState.NotMapped, ItemState.ShouldMoveOnServer)

                .State(ItemState.NameConflictResolveNeeded)
                    .AddTransitionRule(f => f.Mapping == null && NameConflictManager.ShouldMergeMapToResolveNameConflict(f) && !f.IsAnyAncestorInProcess, ItemState.ShouldMap)
                    .AddTransitionRule(f => f.WasSynced && !f.UnsyncInProcess && !f.IsAnyDescendantInProcess, ItemState.ShouldUnlink)

                .State(ItemState.AlternateNameConflictResolveNeeded)
                    .AddTransitionRule(f => f.LocalVersionState != ItemVersionState.Exists && f.ServerVersionState == ItemVersionState.Exists && !f.DoesAnyAncestorHaveAlternateNameConflict && f.CanStartActivityOfType(ItemActivityType.ResolveServerAlternateNameConflict) && !f.IsAnyAncestorInProcess, ItemState.ShouldResolveServerAlternateNameConflict)

                .State(ItemState.UnicodeEquivalentNameConflictResolveNeeded)
                    .AddTransitionRule(f => f.LocalVersionState == ItemVersionState.Exists && !f.DoesAnyAncestorHaveUnicodeEquivalentNameConflict && f.CanStartActivityOfType(ItemActivityType.ResolveLocalUnicodeEquivalentNameConflict) && !f.IsAnyAncestorInProcess && !f.IsAnyDescendantInProcess, ItemState.ShouldResolveLocalUnicodeEquivalentNameConflict)
                    .AddTransitionRule(f => f.LocalVersionState != ItemVersionState.Exists && f.ServerVersionState == ItemVersionState.Exists && !f.DoesAnyAncestorHaveUnicodeEquivalentNameConflict && f.CanStartActivityOfType(ItemActivityType.ResolveServerUnicodeEquivalentNameConflict) && !f.IsAnyAncestorInProcess && !f.IsAnyDescendantInProcess, ItemState.ShouldResolveServerUnicodeEquivalentNameConflict)

                .State(ItemState.ShouldBeMarkedAsSynced)
                    .AddTransitionRule(p => !p.HasRunningActivities, ItemState.Synced)

                .State(ItemState.NeedSync)
                    .AddTransitionRule(f => f.LocalVersion.State != ItemVersionState.Exists, ItemState.LinkedFolderDoesNotExistLocally)
                    .AddUnconditionalTransitionRule(ItemState.UnmapNeeded)

                .State(ItemState.UnmapNeeded)
                    .AddTransitionRule(f => f.Mapping != null && f.CanStartActivityOfType(ItemActivityType.RemoveMapping), ItemState.ShouldRemoveMapping)
                    .AddTransitionRule(f => !f.IsAnyAncestorOrDescendantInProcess(), ItemState.ShouldUnmap)

                .State(ItemState.LinkedFolderDoesNotExistLocally)
                    .AddTransitionRule(f => f.WasSynced && !f.UnsyncInProcess, ItemState.ShouldUnlink)
                    .AddTransitionRule(f => !f.IsAnyAncestorOrDescendantInProcess(), ItemState.ShouldMap)

                .State(ItemState.SyncDisabled)
                    .AddTransitionRule(f => f.LocalVersion.State == ItemVersionState.Exists && f.AllServerDescendantsHaveSyncDisabled, ItemState.UnsyncedFolderShouldBeDeleted)
                    .AddTransitionRule(f => f.LocalVersion.State == ItemVersionState.Exists && !f.AllServerDescendantsHaveSyncDisabled && f.AnyExistingUnsyncedChildrenFilesHaveLocalVersionProtected, ItemState.UnsyncedFilesWithProtectedLocalVersionNeedToBeMovedOut)
                    .AddTransitionRule(f => f.LocalVersion.State == ItemVersionState.Exists && !f.AllExistingChildrenFilesHaveSyncDisabled, ItemState.ShouldEnableFolderSync)
                    .AddTransitionRule(f => f.LocalVersion.State == ItemVersionState.DoesNotExist && !f.AllServerDescendantsHaveSyncDisabled, ItemState.PartiallySyncedFolderShouldBeCreated)
                    .AddTransitionRule(f => f.LocalVersion.State == ItemVersionState.DoesNotExist && f.AllServerDescendantsHaveSyncDisabled, ItemState.UnsyncedItemNeedToBeUnmappedLocally)
                    .AddTransitionRule(f => f.LocalVersion.State == ItemVersionState.NotMapped && !f.AllServerDescendantsHaveSyncDisabled, ItemState.PartiallySyncedFolderShouldBeMapped)
                    .AddUnconditionalTransitionRule(ItemState.UnsyncedDoesNotNeedSync)

                .State(ItemState.ShouldEnableFolderSync)
                    .OnEntry(ReenableSyncForLinkedFolder)
                    .AddUnconditionalTransitionRule(ItemState.NotSynced)

                .State(ItemState.UnsyncedItemNeedToBeUnmappedLocally)
                    .AddTransitionRule(f => !f.IsInProcess, ItemState.UnsyncedItemShouldBeUnmappedLocally)

                .State(ItemState.UnsyncedItemShouldBeUnmappedLocally)
                    .OnEntry(UnmapUnsyncedItemLocally)
                    .AddUnconditionalTransitionRule(ItemState.UnsyncedDoesNotNeedSync)

                .State(ItemState.PartiallySyncedFolderShouldBeMapped)
                    .OnEntry(MapLocallyPartiallySyncedLinkedFolder)
                    .AddUnconditionalTransitionRule(ItemState.PartiallySyncedFolderShouldBeCreated)

                .State(ItemState.PartiallySyncedFolderShouldBeCreated)
                    .AddTransitionRule(f => !f.AnyDescendantIsPendingForServerDeletion, ItemState.ShouldMap)

                .State(ItemState.UnsyncedFolderShouldBeDeleted)
                    .AddTransitionRule(f => f.AllExistingChildrenHaveLocalVersionProtected, ItemState.UnmapShouldBeForced)
                    .AddTransitionRule(f => f.AllLocalChildrenCanBeDeleted && !f.IsInProcess && !f.IsAnyAncestorInProcess, ItemState.ShouldDeleteLocally)

                .State(ItemState.UnsyncedFilesWithProtectedLocalVersionNeedToBeMovedOut)
                    .AddTransitionRule(f => f.AllExistingUnsyncedChildrenFilesHaveLocalVersionProtected && !f.IsAnyDescendantInProcess && f.CanStartActivityOfType(ItemActivityType.UnsyncFilesWithProtectedLocalVersion), ItemState.UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut)

                .State(ItemState.UnsyncedDoesNotNeedSync)
                    .AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

                .State(ItemState.Ignored)
                    .AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

                .OnActivityCompleted(OnActivityCompleted)
                .Build();
        }

        /// <summary>
        /// Runs after each activity on the folder, but does nothing unless the activity reached the
        /// Completed state.
        /// </summary>
        private static void OnActivityCompleted(IInternalLinkedFolder linkedFolder, ItemActivityCompletionInfo itemActivityCompletionInfo)
        {
            if (itemActivityCompletionInfo.ActivityState != ItemActivityState.Completed)
            {
                return;
            }

            // A completed CreateLocally clears UnsyncInProcess. It sets WasSynced only if the
            // local version ended up mapped. Both flags feed the ShouldUnlink rules in
            // NameConflictResolveNeeded and LinkedFolderDoesNotExistLocally.
            if (itemActivityCompletionInfo.ActivityType.IsOneOf(ItemActivityType.CreateLocally))
            {
                if (linkedFolder.LocalVersion.IsMapped)
                {
                    linkedFolder.WasSynced = true;
                }

                linkedFolder.UnsyncInProcess = false;
            }

            // Related items are recalculated as well, because many rules read the state of
            // relatives through IsAnyAncestorInProcess, IsAnyDescendantInProcess and the
            // descendant sync checks.
            linkedFolder.MarkItemAndDescendantsAndAncestorsForRecalculation();
        }

        /// <summary>
        /// Entry handler for PartiallySyncedFolderShouldBeMapped. That state is reached from
        /// SyncDisabled only when LocalVersion.State is NotMapped.
        /// </summary>
        private static void MapLocallyPartiallySyncedLinkedFolder(IInternalLinkedFolder linkedFolder)
        {
            // The precondition is that the local version is unmapped, and a folder that is already
            // mapped is rejected with an exception.
            if (linkedFolder.LocalVersion.IsMapped)
            {
                throw new InvalidOperationException("Linked folder should be unmapped locally");
            }

            Logger.Debug("Map local version of partially synced linked folder: {0} (Link: {1})", linkedFolder.ServerPath, linkedFolder.LinkPath);

            // After this call the machine moves unconditionally to
            // PartiallySyncedFolderShouldBeCreated.
            linkedFolder.MarkNotMappedLocalVersionAsNonexistent();
        }

        /// <summary>
        /// Entry handler for ShouldEnableFolderSync. It is reached from SyncDisabled, so the folder
        /// is expected to have sync disabled on entry.
        /// </summary>
        private void ReenableSyncForLinkedFolder(IInternalLinkedFolder linkedFolder)
        {
            // Reaching this state while sync is already enabled breaks the precondition, so it
            // throws.
            if (linkedFolder.IsSyncEnabled)
            {
                throw new InvalidOperationException("Linked folder should be unsynced");
            }

            Logger.Debug("Reenable linked folder sync: {0} (Link: {1})", linkedFolder.ServerPath, linkedFolder.LinkPath);

            // Records an Enabled selective sync setting keyed by the folder's ServerPath and
            // ServerFileSpacePath.
            this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(linkedFolder.ServerPath, linkedFolder.ServerFileSpacePath, SelectiveSyncState.Enabled));
            // With the flag set, the !IsSyncEnabled rule in NotSynced no longer matches when the
            // machine returns there. The folder then goes on to the later rules instead of back to
            // SyncDisabled.
            linkedFolder.IsSyncEnabled = true;
            linkedFolder.MarkNotMappedLocalVersionAsNonexistent();

            // Only direct children that are files are changed here, and child folders keep their
            // own sync flag.
            foreach (IInternalFile childFile in linkedFolder.Children.OfType<IInternalFile>())
            {
                childFile.IsSyncEnabled = true;
                childFile.MarkNotMappedLocalVersionAsNonexistent();
            }
        }
    }
}
