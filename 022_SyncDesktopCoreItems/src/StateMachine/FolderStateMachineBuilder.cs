/*
 * Builds the state machine that decides what sync step a folder needs from its local and server
 * version states, mapping, name conflicts, permissions, pending moves and selective-sync flags.
 * BuildStateMachine sets guarded transitions for each state, with an unconditional fallback placed
 * after the conditional rules in some states. It also adds entry actions that change the folder
 * and the completion hook. The entry actions DisableFolderSync and ReenableSyncForFolder store the
 * folder's selective-sync setting through the injected manager, which is the builder's only
 * instance state. OnActivityCompleted updates WasSynced and UnsyncInProcess after successful
 * create or delete activities, then marks the affected tree for recalculation.
 */
using System;
using System.Linq;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Desktop.Core.Items.Personalization;

namespace Sync.Desktop.Core.Items.StateMachine
{
	/// <summary>
	/// Folder-specific builder; the name conflict manager and processing manager go to the base
	/// class and are used by the guards and by ItemStateMachine.
	/// </summary>
	internal class FolderStateMachineBuilder : ItemStateMachineBuilder<IInternalFolder>
	{
		/// <summary>
		/// Static so the static entry action and the completion hook can log as well as the
		/// instance methods.
		/// </summary>
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Used only by the two instance entry actions that enable or disable a folder's sync.
		/// </summary>
		private readonly ISelectiveSyncSettingsManager selectiveSyncSettingsManager;
		public FolderStateMachineBuilder(
			NameConflictManager nameConflictManager,
			ItemProcessingManager itemProcessingManager,
			ISelectiveSyncSettingsManager selectiveSyncSettingsManager)
			: base(nameConflictManager, itemProcessingManager)
		{
			// Rejects a null manager at construction, so the entry actions cannot fail on it later
			// when a state is entered.
			Guard.NotNull(selectiveSyncSettingsManager, "selectiveSyncSettingsManager");

			this.selectiveSyncSettingsManager = selectiveSyncSettingsManager;
		}

		public override ItemStateMachine<IInternalFolder> BuildStateMachine()
		{
			// The machine starts in Initial, and NotSynced is made the default state. Example: a
			// folder that exists on both sides, with a local path, sync enabled and no move,
			// mapping, ignore, conflict or undetermined-child flags, fails every conditional
			// NotSynced rule, including NeedSync, because the version states are equal. It reaches
			// ShouldBeMarkedAsSynced and then Synced once HasRunningActivities is false. If
			// instead WasSynced is false, local is DoesNotExist and server is Exists, it goes
			// NeedSync → LocalCreationNeeded → ShouldCreateFolderLocally, once the parent exists
			// locally (or there is none) and no ancestor or descendant is in process.
			return ItemStateMachine<IInternalFolder>.GetBuilder(ItemState.Initial, ItemProcessingManager)
				.State(ItemState.NotSynced)
				.MakeCurrentStateDefault()
				.AddTransitionRule(f => f.PendingMoveTo != null || f.PendingMoveFrom != null, ItemState.MoveNeeded)
				.AddTransitionRule(
					f => f.Mapping != null && (f.HasNameConflict || f.Mapping.MappingState == MappingState.ToBeRemoved),
					ItemState.MappingRemovalNeeded)
				.AddTransitionRule(
					f => f.Mapping != null && f.Mapping.MappingState == MappingState.Initial, ItemState.ShouldPrepareMappedFolder)
				.AddTransitionRule(
					f =>
					f.LocalVersion.State != ItemVersionState.Exists && !(f.ServerVersion.State == ItemVersionState.Exists),
					ItemState.RemovalNeeded)
				.AddTransitionRule(f => f.LocalPath == null, ItemState.DoesNotNeedSync)
				.AddTransitionRule(f => f.IsIgnored || !f.DoesMatchPolicy, ItemState.Ignored)
				.AddTransitionRule(f => f.HasChildrenWithUndeterminedDeletableState, ItemState.Undetermined)
				.AddTransitionRule(f => f.HasUnsupportedServerPath, ItemState.FixLocalPathNeeded)
				.AddTransitionRule(f => f.HasNameConflict, ItemState.NameConflictResolveNeeded)
				.AddTransitionRule(f => f.HasAlternateNameConflict, ItemState.AlternateNameConflictResolveNeeded)
				.AddTransitionRule(f => f.HasUnicodeEquivalentNameConflict, ItemState.UnicodeEquivalentNameConflictResolveNeeded)
				.AddTransitionRule(f => !f.IsSyncEnabled, ItemState.SyncDisabled)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.NotMapped || f.ServerVersion.State == ItemVersionState.NotMapped,
					ItemState.NotMapped)
				.AddTransitionRule(f => !(f.LocalVersion.State == f.ServerVersion.State), ItemState.NeedSync)
				.AddUnconditionalTransitionRule(ItemState.ShouldBeMarkedAsSynced)
				.State(ItemState.MappingRemovalNeeded)
				.AddTransitionRule(f => !f.IsAnyDescendantInProcess, ItemState.ShouldRemoveMapping)
				.State(ItemState.Ignored)
				.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)
				.State(ItemState.RemovalNeeded)
				.AddTransitionRule(
					f => !f.Children.Any() && !f.HasUnconfirmedServerRevision && !f.IsInProcess, ItemState.ShouldBeRemoved)
				.State(ItemState.MoveNeeded)
				.AddTransitionRule(
					f => f.PendingMoveTo != null && f.ParentFolder?.PendingMoveTo == null
						 && f.ServerVersion.State == ItemVersionState.NotMapped, ItemState.ShouldMoveLocally)
				.AddTransitionRule(
					f => f.PendingMoveTo != null && f.ParentFolder?.PendingMoveTo == null
						 && f.LocalVersion.State == ItemVersionState.NotMapped, ItemState.ShouldMoveOnServer)
				.State(ItemState.NameConflictResolveNeeded)
				.AddTransitionRule(
					f =>
					f.ContainingFileSpace is ILinkedFolder && f.ContainingFileSpace.ServerVersion.State == ItemVersionState.DoesNotExist
					&& f.AllLocalChildrenCanBeDeleted && !f.IsAnyDescendantInProcess,
					ItemState.ShouldUnmap)

				.AddTransitionRule(
					f => !f.DoesAnyAncestorHaveNameConflict && f.LocalVersion.State == ItemVersionState.Exists
						 && f.ServerVersion.State != ItemVersionState.Exists
						 && f.CanStartActivityOfType(ItemActivityType.ResolveNameConflict) && !f.IsAnyAncestorInProcess
						 && !f.IsAnyDescendantInProcess && NameConflictManager.ShouldResolveNameConflict(f),
					ItemState.ShouldResolveNameConflict)

				.State(ItemState.AlternateNameConflictResolveNeeded)
				.AddTransitionRule(
					f => f.ServerVersion.State == ItemVersionState.Exists && !f.PermissionLevel.IsModifyOrHigher(),
					ItemState.CannotResolveAlternateNameConflict)
				.AddTransitionRule(
					f =>
					f.LocalVersionState != ItemVersionState.Exists && f.ServerVersionState == ItemVersionState.Exists
					&& !f.DoesAnyAncestorHaveAlternateNameConflict
					&& f.CanStartActivityOfType(ItemActivityType.ResolveServerAlternateNameConflict)
					&& !f.IsAnyAncestorInProcess, ItemState.ShouldResolveServerAlternateNameConflict)
				.State(ItemState.UnicodeEquivalentNameConflictResolveNeeded)
				.AddTransitionRule(
					f => f.ServerVersion.State == ItemVersionState.Exists && !f.PermissionLevel.IsModifyOrHigher(),
					ItemState.CannotResolveUnicodeEquivalentNameConflict)
				.AddTransitionRule(
					f =>
					f.LocalVersionState == ItemVersionState.Exists && !f.DoesAnyAncestorHaveUnicodeEquivalentNameConflict
					&& f.CanStartActivityOfType(ItemActivityType.ResolveLocalUnicodeEquivalentNameConflict)
					&& !f.IsAnyAncestorInProcess && !f.IsAnyDescendantInProcess,
					ItemState.ShouldResolveLocalUnicodeEquivalentNameConflict)
				.AddTransitionRule(
					f =>
					f.LocalVersionState != ItemVersionState.Exists && f.ServerVersionState == ItemVersionState.Exists
					&& !f.DoesAnyAncestorHaveUnicodeEquivalentNameConflict
					&& f.CanStartActivityOfType(ItemActivityType.ResolveServerUnicodeEquivalentNameConflict)
					&& !f.IsAnyAncestorInProcess && !f.IsAnyDescendantInProcess,
					ItemState.ShouldResolveServerUnicodeEquivalentNameConflict)
					
				.State(ItemState.ShouldBeMarkedAsSynced)
				.AddTransitionRule(f => !f.HasRunningActivities, ItemState.Synced)
				.State(ItemState.NeedSync)
				.AddTransitionRule(
					f => f.WasSynced && f.LocalVersion.State == ItemVersionState.Exists
						 && f.ServerVersion.State == ItemVersionState.DoesNotExist, ItemState.LocalDeletionNeeded)
				.AddTransitionRule(
					f =>
					!f.WasSynced && f.LocalVersion.State == ItemVersionState.DoesNotExist
					&& f.ServerVersion.State == ItemVersionState.Exists, ItemState.LocalCreationNeeded)
				.AddTransitionRule(
					f =>
					f.WasSynced && f.LocalVersion.State == ItemVersionState.DoesNotExist
					&& f.ServerVersion.State == ItemVersionState.Exists, ItemState.DeletionFromServerNeeded)
				.AddTransitionRule(
					f => !f.WasSynced && f.LocalVersion.State == ItemVersionState.Exists
						 && f.ServerVersion.State == ItemVersionState.DoesNotExist, ItemState.CreationOnServerNeeded)
				.AddUnconditionalTransitionRule(ItemState.Undetermined)
				.State(ItemState.FixLocalPathNeeded)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.Exists && f.ServerVersion.State != ItemVersionState.Exists
					     && !f.ParentFolder.HasUnsupportedServerPath && !f.IsAnyAncestorInProcess,
					ItemState.ShouldFixLocalPath)
				.AddTransitionRule(
					f => f.ServerVersion.State == ItemVersionState.Exists || f.ParentFolder.HasUnsupportedServerPath,
					ItemState.Ignored)
				.State(ItemState.LocalCreationNeeded)
				.AddTransitionRule(
					f => (f.ParentFolder == null || f.ParentFolder.LocalVersion.State == ItemVersionState.Exists)
					     && !f.IsAnyAncestorOrDescendantInProcess(), ItemState.ShouldCreateFolderLocally)
				.State(ItemState.DeletionFromServerNeeded)
				.AddTransitionRule(
					f => !f.IsSyncExplicitlyDisabled && f.AnyServerDescendantsHaveSyncDisabled, ItemState.ShouldDisableFolderOnlySync)

				.AddTransitionRule(f => !f.PermissionLevel.IsModifyOrHigher(), ItemState.LocalCreationNeeded)
				.AddTransitionRule(
					f => (f.VersionProtectedFromDeletion & VersionProtectedFromDeletion.Server) == VersionProtectedFromDeletion.Server,
					ItemState.LocalCreationNeeded)
				.AddTransitionRule(
					f =>
					!f.IsAnyDescendantServerFileLockedByAnotherUser && f.AllServerChildrenCanBeDeleted && !f.IsIgnored
					&& !f.HasAncestorLinkedFolderBeingUnlinked && f.CanStartActivityOfType(ItemActivityType.DeleteFromServer)
					&& !f.IsAnyAncestorInProcess, ItemState.ShouldDeleteFromServer)

				.State(ItemState.ShouldDisableFolderOnlySync)
				.OnEntry(DisableFolderSync)
				.AddUnconditionalTransitionRule(ItemState.SyncDisabled)
				.State(ItemState.LocalDeletionNeeded)
				.AddTransitionRule(
					f => (f.VersionProtectedFromDeletion & VersionProtectedFromDeletion.Local) == VersionProtectedFromDeletion.Local,
					ItemState.CannotDeleteLocallyAsLocalContentProtected)
				.AddTransitionRule(
					f => !f.IsInProcess && !f.IsAnyDescendantInProcess && f.ContainingFileSpace is ILinkedFolder
						 && f.ContainingFileSpace.State == ItemState.ShouldUnmap, ItemState.ShouldUnmap)
				.AddTransitionRule(
					f => f.Mapping != null && f.CanStartActivityOfType(ItemActivityType.RemoveMapping),
					ItemState.ShouldRemoveMapping)
				.AddTransitionRule(
					f =>
					f.AllLocalChildrenCanBeDeleted && f.CanStartActivityOfType(ItemActivityType.DeleteLocally)
					&& !f.IsAnyAncestorInProcess && !f.HasMappingToBeRemoved, ItemState.ShouldDeleteLocally)
				.State(ItemState.CannotDeleteLocallyAsLocalContentProtected)
				.AddTransitionRule(f => f.CanReCreateDeletedServerVersion, ItemState.CreationOnServerNeeded)
				.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

				.State(ItemState.CreationOnServerNeeded)
				.AddTransitionRule(f => !f.PermissionLevel.IsModifyOrHigher(), ItemState.CannotBeCreatedOnServer)
				.AddTransitionRule(
					f =>
					f.ParentFolder != null && f.ParentFolder.ServerVersion.State == ItemVersionState.Exists
					&& !f.ParentFolder.UnsyncInProcess && !f.IsAnyAncestorOrDescendantInProcess(),
					ItemState.ShouldCreateFolderOnServer)
				.State(ItemState.CannotBeCreatedOnServer)
				.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

				.State(ItemState.SyncDisabled)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.Exists && f.AllServerDescendantsHaveSyncDisabled,
					ItemState.UnsyncedFolderShouldBeDeleted)
				.AddTransitionRule(
					f =>
					f.LocalVersion.State == ItemVersionState.Exists && !f.AllServerDescendantsHaveSyncDisabled
					&& f.AnyExistingUnsyncedChildrenFilesHaveLocalVersionProtected,
					ItemState.UnsyncedFilesWithProtectedLocalVersionNeedToBeMovedOut)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.Exists && !f.AllExistingChildrenFilesHaveSyncDisabled,
					ItemState.ShouldEnableFolderSync)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.DoesNotExist && !f.AllServerDescendantsHaveSyncDisabled,
					ItemState.PartiallySyncedFolderShouldBeCreated)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.DoesNotExist && f.AllServerDescendantsHaveSyncDisabled,
					ItemState.UnsyncedItemNeedToBeUnmappedLocally)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.NotMapped && !f.AllServerDescendantsHaveSyncDisabled,
					ItemState.PartiallySyncedFolderShouldBeMapped)
				.AddUnconditionalTransitionRule(ItemState.UnsyncedDoesNotNeedSync)

				.State(ItemState.UnsyncedItemNeedToBeUnmappedLocally)
				.AddTransitionRule(f => !f.IsInProcess, ItemState.UnsyncedItemShouldBeUnmappedLocally)
				.State(ItemState.UnsyncedItemShouldBeUnmappedLocally)
				.OnEntry(UnmapUnsyncedItemLocally)
				.AddUnconditionalTransitionRule(ItemState.UnsyncedDoesNotNeedSync)

				.State(ItemState.PartiallySyncedFolderShouldBeMapped)
				.OnEntry(MapLocallyPartiallySyncedFolder)
				.AddUnconditionalTransitionRule(ItemState.PartiallySyncedFolderShouldBeCreated)
				.State(ItemState.ShouldEnableFolderSync)
				.OnEntry(ReenableSyncForFolder)
				.AddUnconditionalTransitionRule(ItemState.PartiallySyncedFolderShouldBeCreated)
				.State(ItemState.UnsyncedDoesNotNeedSync)
				.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

				.State(ItemState.UnsyncedFolderShouldBeDeleted)
				.AddTransitionRule(
					f => f.LocalVersion.State == ItemVersionState.Exists && !f.WasSynced, ItemState.CannotBeDeletedForUnsync)
				.AddTransitionRule(
					f => f.AllExistingChildrenHaveLocalVersionProtected && f.ParentFolder?.UnsyncInProcess == false
						 && !f.IsAnyDescendantInProcess && !f.IsAnyAncestorInProcess
						 && f.CanStartActivityOfType(ItemActivityType.ForceUnmap), ItemState.UnmapShouldBeForced)
				.AddTransitionRule(
					f => f.AllLocalChildrenCanBeDeleted && !f.IsInProcess && !f.IsAnyAncestorInProcess, ItemState.ShouldDeleteLocally)

				.State(ItemState.UnsyncedFilesWithProtectedLocalVersionNeedToBeMovedOut)
				.AddTransitionRule(
					f => f.AllExistingUnsyncedChildrenFilesHaveLocalVersionProtected && !f.IsAnyDescendantInProcess
						 && f.CanStartActivityOfType(ItemActivityType.UnsyncFilesWithProtectedLocalVersion),
					ItemState.UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut)

				.State(ItemState.PartiallySyncedFolderShouldBeCreated)
				.AddTransitionRule(f => !f.AnyDescendantIsPendingForServerDeletion, ItemState.LocalCreationNeeded)
				.OnActivityCompleted(OnActivityCompleted)
				.Build();
		}

		/// <summary>
		/// Completion hook registered with OnActivityCompleted in BuildStateMachine; it keeps the
		/// WasSynced flag right, which the NeedSync rules use to choose between creating and
		/// deleting.
		/// </summary>
		private static void OnActivityCompleted(IInternalFolder folder, ItemActivityCompletionInfo itemActivityCompletionInfo)
		{
			// Any state other than Completed returns at once, so a failed activity changes no
			// flags and marks nothing for recalculation.
			if (itemActivityCompletionInfo.ActivityState != ItemActivityState.Completed)
			{
				return;
			}

			// A finished create, on either side, means the folder now exists on both sides.
			if (itemActivityCompletionInfo.ActivityType.IsOneOf(
				ItemActivityType.CreateLocally, ItemActivityType.CreateOnServer))
			{
				// WasSynced is set only when the local version is mapped. Once it is true, a later
				// state of local DoesNotExist with server Exists routes NeedSync to
				// DeletionFromServerNeeded instead of LocalCreationNeeded.
				if (folder.LocalVersion.IsMapped)
				{
					folder.WasSynced = true;
				}

				// Cleared for both create types whatever the mapping; CreationOnServerNeeded and
				// UnsyncedFolderShouldBeDeleted both check the parent's UnsyncInProcess flag
				// before moving on.
				folder.UnsyncInProcess = false;
			}
			// A local delete covers the whole subtree, so WasSynced is reset below the folder as
			// well as on it.
			if (itemActivityCompletionInfo.ActivityType.IsOneOf(ItemActivityType.DeleteLocally))
			{
				// Items whose local version is not mapped are skipped. For each reset item, server
				// Exists with local DoesNotExist now leads to LocalCreationNeeded instead of
				// DeletionFromServerNeeded, so the content comes back from the server rather than
				// being deleted there.
				folder.GetItemWithDescendants(TraversalDirection.Down).Where(f => f.LocalVersion.IsMapped)
					.ForEach(
						f =>
						{
							Logger.Trace("Flushing WasSynced for '{0}'", f.EffectiveServerPath);

							f.WasSynced = false;
						});
			}

			// Runs for every completed activity, including types not handled above, because many
			// guards read ancestor or descendant state such as IsAnyDescendantInProcess or
			// IsAnyAncestorInProcess.
			folder.MarkItemAndDescendantsAndAncestorsForRecalculation();
		}

		/// <summary>
		/// Entry action of PartiallySyncedFolderShouldBeMapped, which SyncDisabled reaches when the
		/// local version is NotMapped and not every server descendant has sync disabled.
		/// </summary>
		private static void MapLocallyPartiallySyncedFolder(IInternalFolder folder)
		{
			// Entering this state with a mapped local version breaks the guard that led here, so
			// it throws instead of going on.
			if (folder.LocalVersion.IsMapped)
			{
				throw new InvalidOperationException("Folder should be unmapped locally");
			}

			Logger.Debug("Map local version of partially synced folder: {0}", folder.ServerPath);

			// The machine then moves unconditionally to PartiallySyncedFolderShouldBeCreated,
			// which leads to LocalCreationNeeded unless a descendant is pending server deletion.
			folder.MarkNotMappedLocalVersionAsNonexistent();
		}

		/// <summary>
		/// Entry action of ShouldEnableFolderSync, reached from SyncDisabled when the folder exists
		/// locally and not all its existing child files have sync disabled; it continues to
		/// PartiallySyncedFolderShouldBeCreated.
		/// </summary>
		private void ReenableSyncForFolder(IInternalFolder folder)
		{
			// The state should only be entered for an unsynced folder, so an enabled one throws.
			if (folder.IsSyncEnabled)
			{
				throw new InvalidOperationException("Folder should be unsynced");
			}

			Logger.Debug("Reenable folder sync: {0}", folder.ServerPath);

			// Stores the Enabled setting under the folder's server path and its file space's
			// server path, so the choice is kept outside the in-memory item.
			this.selectiveSyncSettingsManager.AddOrUpdate(
				new SelectiveSyncSetting(folder.ServerPath, folder.ServerFileSpacePath, SelectiveSyncState.Enabled));

			// The in-memory flag is changed after the setting is stored, so the NotSynced rule for
			// !IsSyncEnabled no longer matches.
			folder.IsSyncEnabled = true;
			folder.MarkNotMappedLocalVersionAsNonexistent();

			// Only direct children that are files are re-enabled here; child folders keep their
			// own flags.
			foreach (var child in folder.Children.OfType<IInternalFile>())
			{
				child.IsSyncEnabled = true;
				child.MarkNotMappedLocalVersionAsNonexistent();
			}
		}

		/// <summary>
		/// Entry action of ShouldDisableFolderOnlySync, reached from DeletionFromServerNeeded when
		/// the folder is not explicitly disabled but some server descendants have sync disabled.
		/// The folder is unsynced instead of being deleted from the server, and the machine then
		/// moves to SyncDisabled.
		/// </summary>
		private void DisableFolderSync(IInternalFolder folder)
		{
			// The opposite precondition of ReenableSyncForFolder: only an enabled folder may be
			// disabled.
			if (!folder.IsSyncEnabled)
			{
				throw new InvalidOperationException("Folder should be synced");
			}

			Logger.Debug("Disable folder sync: {0}", folder.ServerPath);

			// Stores the Disabled setting under the same two-path key used by
			// ReenableSyncForFolder; unlike that method, the children are left unchanged.
			this.selectiveSyncSettingsManager.AddOrUpdate(
				new SelectiveSyncSetting(folder.ServerPath, folder.ServerFileSpacePath, SelectiveSyncState.Disabled));

			// With the flag false, the NotSynced rule for !IsSyncEnabled routes the folder to
			// SyncDisabled on later evaluations.
			folder.IsSyncEnabled = false;
		}
	}
}
