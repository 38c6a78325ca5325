/*
 * Builds the state machine that decides what sync work each file needs. Each state gets guarded
 * transition rules on an IInternalFile, and most chains end in a Should… state that names one
 * concrete action, such as download, upload, delete, move or resolve a conflict. Many guards wait
 * until the file can start that activity type and no ancestor is in process. Completion of
 * activities feeds back through OnActivityCompleted, which records LastSyncedVersionHash. Later
 * passes through NotSynced and NeedSync use that hash to tell which side changed.
 */
using NLog;
using Path = Sync.Common.Entities.FileSystem.Path;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Impl;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;


namespace Sync.Desktop.Core.Items.StateMachine
{
	/// <summary>
	/// State machine definition for files; the static handlers below share one class logger.
	/// </summary>
	internal class FileStateMachineBuilder: ItemStateMachineBuilder<IInternalFile>
	{
		/// <summary>
		/// The base class keeps both managers. NameConflictManager is consulted by the
		/// ShouldResolveNameConflict guard, and ItemProcessingManager is passed to the generic
		/// builder.
		/// </summary>
		public FileStateMachineBuilder(NameConflictManager nameConflictManager, ItemProcessingManager itemProcessingManager) : base(nameConflictManager, itemProcessingManager)
		{
		}

		/// <summary>
		/// NeedSync compares each side's hash with LastSyncedVersionHash. Example: last H0, server
		/// H1, local H0. The all-different condition fails and the server-changed one holds, giving
		/// LocalChangeNeeded and then DownloadNeeded, or LocalFileDeletionNeeded if the server copy
		/// no longer exists. If local is H1 and server is H0, only the unconditional rule applies,
		/// giving ServerChangeNeeded and then UploadNeeded, unless permissions or an unsync block
		/// it. If both differ from H0 and both exist, the result is ResolveVersionConflictNeeded.
		/// </summary>
		public override ItemStateMachine<IInternalFile> BuildStateMachine()
		{
			// NotSynced is the initial and default state, and it classifies the file. Its guards
			// check, in the listed order: pending moves, absence on both sides, no local path,
			// ignored or policy-excluded files, undetermined versions, path and name-conflict
			// problems, disabled sync, unmapped versions, and differing state or hash. The last
			// rule is an unconditional fallback. Example: local and server both Exist with hash
			// H1. Every guard is false, so the file reaches ShouldBeMarkedAsSynced and then Synced
			// once it has no running activities.
			var builder = ItemStateMachine<IInternalFile>.GetBuilder(ItemState.NotSynced, ItemProcessingManager)
				.State(ItemState.NotSynced)
					.MakeCurrentStateDefault()
					.AddTransitionRule(file => file.PendingMoveTo != null || file.PendingMoveFrom != null, ItemState.MoveNeeded)
					.AddTransitionRule(file => file.LocalVersion.State != ItemVersionState.Exists && file.ServerVersion.State != ItemVersionState.Exists, ItemState.RemovalNeeded)
					.AddTransitionRule(file => file.LocalPath == null, ItemState.DoesNotNeedSync)
					.AddTransitionRule(file => file.IsIgnored || !file.DoesMatchPolicy, ItemState.Ignored)
					.AddTransitionRule(file => file.LocalVersion.IsUndetermined, ItemState.ComputeLocalFileHashNeeded)
					.AddTransitionRule(file => file.LocalVersion.IsUndetermined || file.ServerVersion.IsUndetermined, ItemState.Undetermined)
					.AddTransitionRule(file => file.HasUnsupportedServerPath, ItemState.FixLocalPathNeeded)
					.AddTransitionRule(file => file.HasNameConflict, ItemState.NameConflictResolveNeeded)
					.AddTransitionRule(file => file.HasAlternateNameConflict, ItemState.AlternateNameConflictResolveNeeded)
					.AddTransitionRule(file => file.HasUnicodeEquivalentNameConflict, ItemState.UnicodeEquivalentNameConflictResolveNeeded)
					.AddTransitionRule(file => !file.IsSyncEnabled, ItemState.SyncDisabled)
					.AddTransitionRule(file => file.LocalVersion.State == ItemVersionState.NotMapped || file.ServerVersion.State == ItemVersionState.NotMapped, ItemState.NotMapped)
					.AddTransitionRule(file => file.LocalVersion.State != file.ServerVersion.State || file.LocalVersion.Metadata.Hash != file.ServerVersion.Metadata.Hash, ItemState.NeedSync)
					.AddUnconditionalTransitionRule(ItemState.ShouldBeMarkedAsSynced)
				.State(ItemState.Ignored)
					.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)
				.State(ItemState.RemovalNeeded)
					.AddTransitionRule(file => !file.HasUnconfirmedServerRevision && !file.IsInProcess, ItemState.ShouldBeRemoved)
				.State(ItemState.ComputeLocalFileHashNeeded)
					.AddTransitionRule(file => file.DoesAnyAncestorHaveNameConflict == false && file.CanStartActivityOfType(ItemActivityType.ComputeLocalFileHash), ItemState.ShouldComputeLocalFileHash)
				.State(ItemState.MoveNeeded)
					.AddTransitionRule(file => file.PendingMoveTo != null && file.ParentFolder?.PendingMoveTo == null && file.ServerVersion.State == ItemVersionState.NotMapped, ItemState.ShouldMoveLocally)
					.AddTransitionRule(file => file.PendingMoveTo != null && file.ParentFolder?.PendingMoveTo == null && file.LocalVersion.State == ItemVersionState.NotMapped, ItemState.ShouldMoveOnServer)

				.State(ItemState.NameConflictResolveNeeded)
					.AddTransitionRule(file => file.ContainingFileSpace is ILinkedFolder && file.ContainingFileSpace.ServerVersion.State == ItemVersionState.DoesNotExist &&
					                           file.LocalVersion.Metadata.Hash == file.LastSyncedVersionHash && !file.IsInProcess, ItemState.ShouldUnmap)
					.AddTransitionRule(file => !file.DoesAnyAncestorHaveNameConflict && file.LocalVersion.State == ItemVersionState.Exists && file.ServerVersion.State != ItemVersionState.Exists &&
					                           file.CanStartActivityOfType(ItemActivityType.ResolveNameConflict) &&
					                           !file.IsAnyAncestorInProcess && NameConflictManager.ShouldResolveNameConflict(file), ItemState.ShouldResolveNameConflict)
				.State(ItemState.AlternateNameConflictResolveNeeded)
					.AddTransitionRule(file => file.ServerVersion.State == ItemVersionState.Exists && !file.PermissionLevel.IsModifyOrHigher(), ItemState.CannotResolveAlternateNameConflict)
					.AddTransitionRule(file => file.LocalVersionState != ItemVersionState.Exists && file.ServerVersionState == ItemVersionState.Exists &&
					                           !file.DoesAnyAncestorHaveAlternateNameConflict && file.CanStartActivityOfType(ItemActivityType.ResolveServerAlternateNameConflict) &&
											   !file.IsAnyAncestorInProcess, ItemState.ShouldResolveServerAlternateNameConflict)

				.State(ItemState.UnicodeEquivalentNameConflictResolveNeeded)
					.AddTransitionRule(file => file.ServerVersion.State == ItemVersionState.Exists && !file.PermissionLevel.IsModifyOrHigher(), ItemState.CannotResolveUnicodeEquivalentNameConflict)
					.AddTransitionRule(file => file.LocalVersionState == ItemVersionState.Exists && !file.DoesAnyAncestorHaveUnicodeEquivalentNameConflict &&
					                           file.CanStartActivityOfType(ItemActivityType.ResolveLocalUnicodeEquivalentNameConflict) &&
											   !file.IsAnyAncestorInProcess,
											   ItemState.ShouldResolveLocalUnicodeEquivalentNameConflict)
					.AddTransitionRule(file => file.LocalVersionState != ItemVersionState.Exists && file.ServerVersionState == ItemVersionState.Exists &&
					                           !file.DoesAnyAncestorHaveUnicodeEquivalentNameConflict && file.CanStartActivityOfType(ItemActivityType.ResolveServerUnicodeEquivalentNameConflict) &&
											   !file.IsAnyAncestorInProcess, ItemState.ShouldResolveServerUnicodeEquivalentNameConflict)

				.State(ItemState.ShouldBeMarkedAsSynced)
					.AddTransitionRule(file => !file.HasRunningActivities, ItemState.Synced)

				.State(ItemState.NeedSync)
					.AddTransitionRule(file => file.ServerVersion.Metadata.Hash != file.LastSyncedVersionHash && file.LocalVersion.Metadata.Hash != file.LastSyncedVersionHash, ItemState.AllVersionsAreDifferent)
					.AddTransitionRule(file => file.ServerVersion.Metadata.Hash != file.LastSyncedVersionHash, ItemState.LocalChangeNeeded)
					.AddUnconditionalTransitionRule(ItemState.ServerChangeNeeded)

				.State(ItemState.FixLocalPathNeeded)
					.AddTransitionRule(file => file.LocalVersion.State == ItemVersionState.Exists && file.ServerVersion.State != ItemVersionState.Exists &&
					                           !file.ParentFolder.HasUnsupportedServerPath && !file.IsAnyAncestorInProcess, ItemState.ShouldFixLocalPath)
					.AddTransitionRule(file => file.ServerVersion.State == ItemVersionState.Exists || file.ParentFolder.HasUnsupportedServerPath, ItemState.Ignored)

				.State(ItemState.AllVersionsAreDifferent)
					.AddTransitionRule(file => file.ServerVersion.State == ItemVersionState.Exists && file.LocalVersion.State == ItemVersionState.Exists, ItemState.ResolveVersionConflictNeeded)
					.AddTransitionRule(file => file.ServerVersion.State == ItemVersionState.DoesNotExist, ItemState.ServerChangeNeeded)
					.AddUnconditionalTransitionRule(ItemState.DownloadNeeded)

				.State(ItemState.ResolveVersionConflictNeeded)
					.AddTransitionRule(file => !file.IsAnyAncestorInProcess, ItemState.ShouldResolveVersionConflict)
				.State(ItemState.LocalChangeNeeded)
					.AddTransitionRule(file => file.ServerVersion.State == ItemVersionState.DoesNotExist, ItemState.LocalFileDeletionNeeded)
					.AddUnconditionalTransitionRule(ItemState.DownloadNeeded)

				.State(ItemState.LocalFileDeletionNeeded)
					.AddTransitionRule(file => !file.IsInProcess && file.ContainingFileSpace is ILinkedFolder && file.ContainingFileSpace.State == ItemState.ShouldUnmap, ItemState.ShouldUnmap)
					.AddTransitionRule(file => file.CanStartActivityOfType(ItemActivityType.DeleteLocally) && !file.IsAnyAncestorInProcess && !file.HasMappingToBeRemoved, ItemState.ShouldDeleteLocally)
				.State(ItemState.ServerChangeNeeded)
					.AddTransitionRule(file => !file.PermissionLevel.IsModifyOrHigher() || file.UnsyncInProcess, ItemState.CannotMakeServerChange)
					.AddTransitionRule(file => file.LocalVersion.State == ItemVersionState.DoesNotExist, ItemState.ServerFileDeletionNeeded)
					.AddUnconditionalTransitionRule(ItemState.UploadNeeded)

				.State(ItemState.ServerFileDeletionNeeded)
					.AddTransitionRule(file => file.IsServerVersionLockedByAnotherUser && !file.PermissionLevel.IsFullControlOrOwner(), ItemState.DownloadNeeded)
					.AddTransitionRule(file => !file.HasAncestorLinkedFolderBeingUnlinked && file.CanStartActivityOfType(ItemActivityType.DeleteFromServer) && !file.IsAnyAncestorInProcess, ItemState.ShouldDeleteFromServer)
				.State(ItemState.CannotMakeServerChange)
					.AddTransitionRule(file => file.LocalVersion.State == ItemVersionState.DoesNotExist, ItemState.DownloadNeeded)
					.AddTransitionRule(file => file.WasSynced && !file.UnsyncInProcess, ItemState.ShouldResolveVersionConflict)
					.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

				.State(ItemState.SyncDisabled)
					.AddTransitionRule(file => file.LocalVersion.State == ItemVersionState.Exists, ItemState.DeletionOfUnsyncedFileNeeded)
					.AddTransitionRule(file => file.LocalVersion.State == ItemVersionState.DoesNotExist, ItemState.UnsyncedItemNeedToBeUnmappedLocally)
					.AddUnconditionalTransitionRule(ItemState.UnsyncedDoesNotNeedSync)

				.State(ItemState.UnsyncedItemNeedToBeUnmappedLocally)
					.AddTransitionRule(file => !file.IsInProcess, ItemState.UnsyncedItemShouldBeUnmappedLocally)
				.State(ItemState.UnsyncedItemShouldBeUnmappedLocally)
					.OnEntry(UnmapUnsyncedItemLocally)
					.AddUnconditionalTransitionRule(ItemState.UnsyncedDoesNotNeedSync)
				.State(ItemState.UnsyncedDoesNotNeedSync)
					.AddUnconditionalTransitionRule(ItemState.DoesNotNeedSync)

				.State(ItemState.DeletionOfUnsyncedFileNeeded)
					.AddTransitionRule(file => file.LocalVersion.Metadata.Hash == file.LastSyncedVersionHash && file.WasSynced, ItemState.LocalFileDeletionNeeded)
					.AddUnconditionalTransitionRule(ItemState.CannotBeDeletedForUnsync)

				.State(ItemState.DownloadNeeded)
					.AddTransitionRule(file => file.ParentFolder.LocalVersion.State == ItemVersionState.Exists && !file.IsAnyAncestorInProcess && file.CanStartActivityOfType(ItemActivityType.Download), ItemState.ShouldDownload)

				.State(ItemState.UploadNeeded)
					.AddTransitionRule(file => !file.IsServerVersionLockedByAnotherUser
											&& file.ParentFolder.ServerVersion.State == ItemVersionState.Exists
					                        && !file.ParentFolder.UnsyncInProcess
					                        && !file.IsAnyAncestorInProcess
					                        && file.CanStartActivityOfType(ItemActivityType.Upload),
											ItemState.ShouldUpload)
				.State(ItemState.ShouldResolveVersionConflict)
					.OnEntry(OnShouldResolveVersionConflictStateEntered)
					.OnActivityCompleted(OnActivityCompleted);

			// Produces the immutable machine from the accumulated state and rule definitions.
			return builder.Build();
		}

		/// <summary>
		/// Runs on entry into ShouldResolveVersionConflict. That state can be reached from
		/// ResolveVersionConflictNeeded or from CannotMakeServerChange when a previously synced
		/// file cannot be changed on the server.
		/// </summary>
		private static void OnShouldResolveVersionConflictStateEntered(IInternalFile file)
		{
			// Logs the server path because the conflict concerns the server copy.
			Logger.Debug("Initiate version conflict for '{0}'", file.ServerPath);
			// Starts the conflict handling on the file itself. Its outcome arrives later as a
			// ResolveVersionConflict activity completion.
			file.InitiateVersionConflict();
		}

		/// <summary>
		/// Activity completion hook registered on the ShouldResolveVersionConflict state. It
		/// updates the bookkeeping that the NotSynced and NeedSync rules compare against.
		/// </summary>
		private static void OnActivityCompleted(IInternalFile file, ItemActivityCompletionInfo completionInfo)
		{
			// Trace-level record of every completion, including ones that did not succeed.
			Logger.Trace("Activity {0} finished with {1} for {2}", completionInfo.ActivityType, completionInfo.ActivityState, file.LocalPath);

			// Only successful completions change the file. Other activity states leave
			// LastSyncedVersionHash and UnsyncInProcess untouched, so the same hash comparisons
			// route the file again.
			if (completionInfo.ActivityState == ItemActivityState.Completed)
			{
				// The conflict is settled on the file before the synced hash is overwritten below.
				if (completionInfo.ActivityType == ItemActivityType.ResolveVersionConflict)
				{
					file.TryResolveVersionConflict();
				}
				// These five activities each leave local and server holding the same content, so
				// the hash they expected becomes the new sync baseline. Example: a download
				// expecting H2 sets LastSyncedVersionHash to H2. Then local, server and
				// last-synced all match, and NotSynced falls through to ShouldBeMarkedAsSynced.
				if (completionInfo.ActivityType.IsOneOf(ItemActivityType.ResolveVersionConflict, ItemActivityType.Download, ItemActivityType.Upload, ItemActivityType.DeleteLocally, ItemActivityType.DeleteFromServer))
				{
					// The assignment happens even when ExpectedHash is null, which clears the
					// baseline.
					file.LastSyncedVersionHash = completionInfo.ExpectedHash;
					// A non-null hash means a real synced version exists, so a pending unsync no
					// longer blocks server changes (see CannotMakeServerChange).
					if (completionInfo.ExpectedHash != null)
					{
						file.UnsyncInProcess = false;
					}
				}
			}
		}

		/// <summary>
		/// One static logger shared by both handlers, named after this class.
		/// </summary>
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
	}
}
