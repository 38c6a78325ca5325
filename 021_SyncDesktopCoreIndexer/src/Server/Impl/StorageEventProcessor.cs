/*
 * Applies one server file-space event to the client's item store through the context's item
 * manager. ProcessEvent matches the event's runtime type to a handler. Each handler builds a key
 * or value from the event fields and the file-space path, then passes the event revision and,
 * where accepted, the revision update option chosen at construction. Unlock-request and comment
 * events, and folder updates, only advance the file-space revision; client commands do nothing.
 * Failures are logged and rethrown, except revision exceptions, which pass through unlogged.
 */
#region Using Directives

using System;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Events.ClientCommands;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.TypeSwitch;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Impl.Entities;

#endregion

namespace Sync.Desktop.Core.Indexer.Server.Impl
{
	public class StorageEventProcessor : IStorageEventProcessor
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Passed unchanged to every item-manager call that takes it; the tag and file-space
		/// revision calls don't.
		/// </summary>
		private readonly RevisionUpdateOption revisionUpdateOption;

		public StorageEventProcessor(ServerIndexingContext context, RevisionUpdateOption revisionUpdateOption)
		{
			Guard.NotNull(context, "context");

			this.Context = context;
			this.revisionUpdateOption = revisionUpdateOption;
		}

		public ServerIndexingContext Context { get; private set; }

		public void ProcessEvent(ServerFileSpaceEvent storageEvent, ServerPath fileSpacePath)
		{
			Logger.Debug("Processing event: {0}. File space: {1}.", storageEvent, fileSpacePath);
			try
			{
				// Link events are handled without the file-space path, since their handler takes
				// only the event; client commands match an empty handler, so they don't reach the
				// throwing fallback.
				Switch.OnType(storageEvent)
					.Case<FileEvent>(ev => this.ProcessFileEvent(ev, fileSpacePath))
					.Case<FileDeletedEvent>(ev => this.ProcessFileDeletedEvent(ev, fileSpacePath))
					.Case<FolderEvent>(ev => this.ProcessFolderEvent(ev, fileSpacePath))
					.Case<PermissionEvent>(ev => this.ProcessPermissionEvent(ev, fileSpacePath))
					.Case<PermissionDeletedEvent>(ev => this.ProcessPermissionDeletedEvent(ev, fileSpacePath))
					.Case<PermissionExpiredEvent>(ev => this.ProcessPermissionExpiredEvent(ev, fileSpacePath))
					.Case<LinkEvent>(this.ProcessLinkEvent)
					.Case<LockEvent>(ev => this.ProcessLockEvent(ev, fileSpacePath))
					.Case<LockDeletedEvent>(ev => this.ProcessLockDeletedEvent(ev, fileSpacePath))
					.Case<UnlockRequestEvent>(ev => this.UpdateFileSpaceRevision(ev, fileSpacePath))
					.Case<UnlockRequestDeletedEvent>(ev => this.UpdateFileSpaceRevision(ev, fileSpacePath))
					.Case<CommentEvent>(ev => this.UpdateFileSpaceRevision(ev, fileSpacePath))
					.Case<CommentDeletedEvent>(ev => this.UpdateFileSpaceRevision(ev, fileSpacePath))
					.Case<TagCreatedEvent>(ev => this.AddTagToItem(ev, fileSpacePath))
					.Case<TagDeletedEvent>(ev => this.RemoveTagFromItem(ev, fileSpacePath))
					.Case<ShareCreatedUpdatedEvent>(ev => this.ProcessShareEvent(ev, fileSpacePath))
					.Case<ShareDeletedEvent>(ev => this.ProcessShareDeleteEvent(ev, fileSpacePath))
					.Case<MoveEvent>(ev => this.ProcessMoveEvent(ev, fileSpacePath))
					.Case<ClientCommand>(ev => { })
					.OtherwiseThrow("Invalid event type.");
			}
			catch (RevisionException)
			{
				// Caught ahead of the general clause so revision failures reach the caller without
				// an error log entry.
				throw;
			}
			catch (Exception e)
			{
				Logger.ErrorException(e, "Failed to process event {0}. File space: {1}.", storageEvent, fileSpacePath);
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		private void RemoveTagFromItem(TagDeletedEvent ev, ServerPath fileSpacePath)
		{
			// Tag events carry their own entry type, so the key can name either a file or a
			// folder.
			ServerItemKey serverItemKey = new ServerItemKey(ev.Path, fileSpacePath, ev.Type);

			this.Context.ItemManager.RemoveServerItemTag(serverItemKey, ev.Revision, ev.Name);
		}

		private void AddTagToItem(TagCreatedEvent ev, ServerPath fileSpacePath)
		{
			ServerItemKey serverItemKey = new ServerItemKey(ev.Path, fileSpacePath, ev.Type);
			this.Context.ItemManager.AddServerItemTag(serverItemKey, ev.Revision, ev.Name);
		}

		private void ProcessShareDeleteEvent(ShareDeletedEvent ev, ServerPath fileSpacePath)
		{
			this.Context.ItemManager.DeleteShare(ev.Path, ev.Revision, fileSpacePath, this.revisionUpdateOption);
		}

		private void ProcessShareEvent(ShareCreatedUpdatedEvent ev, ServerPath fileSpacePath)
		{
			// The event must carry a date, as its value is read without a check; the revision goes
			// both into the invitation and to the update call.
			ShareInvitation shareInvitation = new ShareInvitation(ev.Path, ev.UserIdentity, ev.PermissionLevel, ev.IsGranteeNotified, ev.Date.Value, ev.Revision);
			this.Context.ItemManager.UpdateShare(shareInvitation, ev.Revision, fileSpacePath, this.revisionUpdateOption);
		}

		private void ProcessMoveEvent(MoveEvent ev, ServerPath fileSpacePath)
		{
			// Both the old and the new path go to the item manager, which resolves the move.
			this.Context.ItemManager.NotifyAboutServerMove(ev.OldPath, ev.Path, fileSpacePath, ev.Revision,
				this.revisionUpdateOption);
		}

		/// <summary>
		/// Used for events whose only effect here is moving the file-space revision forward.
		/// </summary>
		private void UpdateFileSpaceRevision(ServerFileSpaceEvent storageEvent, ServerPath fileSpacePath)
		{
			this.Context.ItemManager.SetServerFileSpaceRevision(fileSpacePath, storageEvent.Revision);
		}

		private void ProcessFileEvent(FileEvent fileEvent, ServerPath fileSpacePath)
		{
			Logger.Trace("Setting version metadata for {0}", fileEvent.Path);
			// The file info is converted through ServerIndexerUtils.ConvertMetadata, while the
			// event date and user identity travel as separate arguments.
			this.Context.ItemManager.SetServerVersionMetadata(fileEvent.Path, fileSpacePath,
				ServerIndexerUtils.ConvertMetadata(fileEvent.FileInfo), fileEvent.Date, fileEvent.UserIdentity,
				fileEvent.Revision, this.revisionUpdateOption);
		}

		private void ProcessFileDeletedEvent(FileDeletedEvent fileDeletedEvent, ServerPath fileSpacePath)
		{
			Logger.Trace("Marking {0} as DNE", fileDeletedEvent.Path);
			// The key is always typed as a file, since this event kind provides no entry type.
			ServerItemKey serverItemKey = new ServerItemKey(fileDeletedEvent.Path, fileSpacePath,
				FileSystemEntryType.File);
			this.Context.ItemManager.MarkServerVersionAsNonexistent(serverItemKey, fileDeletedEvent.Revision,
				this.revisionUpdateOption);
		}

		private void ProcessFolderEvent(FolderEvent folderEvent, ServerPath fileSpacePath)
		{
			switch (folderEvent.Action)
			{
				// Created and UpdateTrees take the same path and store fresh folder metadata.
				case ServerEventAction.Created:
				case ServerEventAction.UpdateTrees:
					// Without a date the default folder metadata is used; with one, the date
					// becomes the metadata's first argument.
					FileSystemEntryMetadata metadata = folderEvent.Date.HasValue
						? new FolderMetadata(folderEvent.Date.Value, null, null)
						: FolderMetadata.Default;
					this.Context.ItemManager.SetServerVersionMetadata(folderEvent.Path, fileSpacePath,
						metadata, folderEvent.Date, folderEvent.UserIdentity, folderEvent.Revision, this.revisionUpdateOption);
					break;

				case ServerEventAction.Updated:
					// Folder updates change nothing but the revision.
					this.Context.ItemManager.SetServerFileSpaceRevision(fileSpacePath, folderEvent.Revision);
					break;

				case ServerEventAction.Deleted:
					ServerItemKey serverItemKey = new ServerItemKey(folderEvent.Path, fileSpacePath,
						FileSystemEntryType.Folder);
					// Unlike file deletion, folder deletion also passes the user identity.
					this.Context.ItemManager.MarkServerVersionAsNonexistent(serverItemKey, folderEvent.Revision,
						this.revisionUpdateOption, folderEvent.UserIdentity);
					break;

				default:
					// Any other action throws, which ProcessEvent then logs and rethrows.
					throw new ArgumentException("Invalid action.");
			}
		}

		private void ProcessPermissionEvent(PermissionEvent permissionEvent, ServerPath fileSpacePath)
		{
			// The key's entry type comes from the permission's target type, not from the event.
			this.Context.ItemManager.SetPermission(
				new ServerItemKey(permissionEvent.Path, fileSpacePath, permissionEvent.Permission.TargetType),
				permissionEvent.Permission, permissionEvent.Revision, this.revisionUpdateOption);
		}

		private void ProcessPermissionDeletedEvent(PermissionDeletedEvent permissionDeletedEvent, ServerPath fileSpacePath)
		{
			this.Context.ItemManager.RemovePermission(
				new ServerItemKey(permissionDeletedEvent.Path, fileSpacePath, permissionDeletedEvent.Type),
				permissionDeletedEvent.Identity, permissionDeletedEvent.Revision, this.revisionUpdateOption);
		}

		private void ProcessPermissionExpiredEvent(PermissionExpiredEvent permissionExpiredEvent, ServerPath fileSpacePath)
		{
			// An expired permission is removed exactly like a deleted one.
			this.Context.ItemManager.RemovePermission(
				new ServerItemKey(permissionExpiredEvent.Path, fileSpacePath, permissionExpiredEvent.Type),
				permissionExpiredEvent.Identity, permissionExpiredEvent.Revision, this.revisionUpdateOption);
		}

		private void ProcessLinkEvent(LinkEvent linkEvent)
		{
			switch (linkEvent.Action)
			{
				case ServerEventAction.Created:
					bool isSyncedByDefault = linkEvent.IsSyncedByDefault;
					// LinkFolder takes the target path first and the event path second.
					this.Context.ItemManager.LinkFolder(linkEvent.TargetPath, linkEvent.Path, linkEvent.Date,
						linkEvent.Revision, isSyncedByDefault, this.revisionUpdateOption);
					break;

				case ServerEventAction.Updated:
					// The argument order is the reverse of LinkFolder: event path first, target
					// path second.
					this.Context.ItemManager.UpdateLinkedFolder(linkEvent.Path, linkEvent.TargetPath,
						linkEvent.Revision, this.revisionUpdateOption);
					break;

				case ServerEventAction.Deleted:
					// Unlinking needs only the target path.
					this.Context.ItemManager.UnlinkFolder(linkEvent.TargetPath, linkEvent.Revision,
						this.revisionUpdateOption);
					break;

				default:
					throw new ArgumentException("Invalid action.");
			}
		}

		private void ProcessLockEvent(LockEvent lockEvent, ServerPath fileSpacePath)
		{
			// The lock object carries its own location, so only the file-space path is added.
			this.Context.ItemManager.SetServerFileLock(lockEvent.FileLock, fileSpacePath, lockEvent.Revision, this.revisionUpdateOption);
		}

		private void ProcessLockDeletedEvent(LockDeletedEvent lockDeletedEvent, ServerPath fileSpacePath)
		{
			// Removal is keyed by the event path within the file space.
			this.Context.ItemManager.RemoveServerFileLock(lockDeletedEvent.Path, fileSpacePath, lockDeletedEvent.Revision, this.revisionUpdateOption);
		}
	}
}
