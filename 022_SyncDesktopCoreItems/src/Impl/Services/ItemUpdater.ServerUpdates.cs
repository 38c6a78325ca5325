/*
 * Applies server-side changes to the item map: permissions, tags and file locks on an item found
 * by server key or path, throwing ItemException when it is absent. Also creates and removes linked
 * folders for shares, updates share invitations and pushes selective sync state down the tree. The
 * mapping predicates decide whether a server or local version may be mapped, given the parent's
 * mapping and conflicting items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Personalization;
using Path = Sync.Common.Entities.FileSystem.Path;

namespace Sync.Desktop.Core.Items.Impl.Services
{
	internal sealed partial class ItemUpdater
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Requires a parent folder. A server version is mapped only under a server-mapped parent
		/// and only when the item has a local path.
		/// </summary>
		private bool ShouldMapServerVersion(IInternalItem item)
		{
			return item.ParentFolder.ServerVersion.IsMapped && item.LocalPath != null;
		}

		private bool ShouldMapLocalVersion(IInternalItem item)
		{
			// A local version is mapped only under a locally mapped parent and when no conflicting
			// item of the same kind is already mapped locally.
			return item.ParentFolder.LocalVersion.IsMapped && !DoesItemConflictWithLocallyMappedItem(item);
		}

		private bool DoesItemConflictWithLocallyMappedItem(IInternalItem item)
		{
			// An item without a local path cannot collide locally, so it never conflicts.
			if (item.LocalPath == null)
			{
				return false;
			}

			// Files are checked only against conflicting files and folders only against
			// conflicting folders; a file never counts as conflicting with a folder here.
			return Switch<bool>
				.OnType(item)
				.Case<IInternalFile>(
					DoesItemConflictWithLocallyMappedItem<IInternalFile>)
				.Case<IInternalFolder>(
					DoesItemConflictWithLocallyMappedItem<IInternalFolder>)
				.Result;
		}

		private bool DoesItemConflictWithLocallyMappedItem<TConflictingItem>(IInternalItem item)
			where TConflictingItem : IInternalItem
		{
			var conflictingItem = GetConflictingItems(item)
				.OfType<TConflictingItem>()
				.Any(i => i.LocalVersion.IsMapped);

			return conflictingItem;
		}

		private void SetPermission(ServerItemKey itemKey, Permission permission)
		{
			var item = map.FindMappedItem(itemKey);

			if (item == null)
			{
				throw new ItemException("Cannot find item: " + itemKey);
			}

			item.SetPermission(permission);
		}

		private void RemovePermission(ServerItemKey itemKey, Identity identity)
		{
			var item = map.FindMappedItem(itemKey);

			if (item == null)
			{
				throw new ItemException("Cannot find item.", itemKey.Path);
			}

			item.RemovePermission(identity);
		}

		private void ReplacePermissions(ServerItemKey itemKey, IEnumerable<Permission> permissions)
		{
			var item = map.FindMappedItem(itemKey);

			if (item == null)
			{
				throw new ItemException("Cannot find item.", itemKey.Path);
			}

			item.ReplacePermissions(permissions);
		}

		private void ReplaceTags(ServerItemKey itemKey, string[] tags)
		{
			var item = map.FindMappedItem(itemKey);

			if (item == null)
			{
				throw new ItemException("Cannot find item.", itemKey.Path);
			}

			// Only the tags of the server metadata change; the remaining fields are carried into a
			// new metadata object.
			SetVersionMetadata(item, ItemVersionType.Server, GetNewMetadataWithTag(item.ServerVersion.Metadata, tags));
		}

		private void SetServerFileLock(ServerFileLock fileLock, ServerPath fileSpacePath)
		{
			var file = map.FindMappedItem<File>(fileLock.Path, fileSpacePath);

			if (file == null)
			{
				throw new ItemException("Cannot find file.", fileLock.Path);
			}

			file.ServerLock = fileLock;
		}

		private void RemoveServerFileLock(ServerPath path, ServerPath fileSpacePath)
		{
			var file = map.FindMappedItem<File>(path, fileSpacePath);

			if (file == null)
			{
				throw new ItemException("Cannot find file.", path);
			}

			file.ServerLock = null;
		}

		private void LinkFolder(ServerPath serverPath, ServerPath linkPath, DateTime? linkCreationDate, bool isSyncedByDefault)
		{
			// Already-unlinked folders are ignored. If an active link with the same link path
			// exists, the call is a no-op. Otherwise every other active link of this server path
			// is unlinked before the new one is created.
			var linkedFolders = map.FindLinkedFolders(serverPath).Where(f => !f.IsUnlinked).ToArray();

			if (linkedFolders.Any(f => f.LinkPath == linkPath))
			{
				return;
			}

			linkedFolders.ForEach(UnlinkFolder);

			var syncFolder = map.SyncFolder;
			// The local path is the sync folder's path plus the link name, or null when the sync
			// folder has no local path.
			var linkMapping = new PathMapping(serverPath, syncFolder.LocalPath != null ? syncFolder.LocalPath.Append(linkPath.Name) : null);
			var linkedFolder = itemFactory.CreateLinkedFolder(id: Guid.NewGuid(), pathMapping: linkMapping, linkPath: linkPath);
			var serverMetadata = linkCreationDate.HasValue ? new FolderMetadata(linkCreationDate.Value) : FolderMetadata.Default;
			linkedFolder.SetVersionMetadata(ItemVersionType.Server, serverMetadata);
			linkedFolder.MarkItemAndAncestorsForRecalculation();
			AfterLinkedFolderCreatedOrRemoved(serverPath, serverMetadata);
			nameConflictManager.UpdateNameConflicts(linkedFolder);

			if (shareInvitationManager.GetInvitation(serverPath) != null)
			{
				shareInvitationManager.MarkInvitationForRemoval(serverPath);
			}

			// With UseSyncByDefaultSettingOfShare, a share not synced by default gets a disabled
			// selective sync setting and its sync disabled. UseApplicationSettings ignores the
			// share flag, and any other value throws.
			var behaviour = configurationProvider.Configuration.SyncByDefaultShareProcessingBehaviour;

			switch (behaviour)
			{
				case SyncByDefaultShareProcessingBehaviour.UseSyncByDefaultSettingOfShare:
					if (isSyncedByDefault)
					{
						break;
					}

					selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(linkedFolder.ServerPath, linkedFolder.ServerFileSpacePath, SelectiveSyncState.Disabled));
					DisableItemSync(linkedFolder);
					break;

				case SyncByDefaultShareProcessingBehaviour.UseApplicationSettings:
					Logger.Debug("Share SyncByDefault parameter value will be ignored according to the application settings");
					break;

				default:
					throw new ArgumentOutOfRangeException("syncByDefaultShareProcessingBehaviour", behaviour, "Unknown type of SyncByDefaultShareProcessingBehaviour application setting");
			}
		}

		private void UnlinkFolder(ServerPath path)
		{
			map.FindLinkedFolders(path).Where(f => !f.IsUnlinked).Materialize().ForEach(UnlinkFolder);
		}

		private void UnlinkFolder(LinkedFolder linkedFolder)
		{
			// A link never present on the server is removed outright. An existing one has its
			// server version cleared and its local mapping queued for removal. Any other state is
			// left unchanged.
			switch (linkedFolder.ServerVersion.State)
			{
				case ItemVersionState.Nonexistent:
					RemoveItem(linkedFolder);
					break;

				case ItemVersionState.Exists:
					linkedFolder.MarkVersionAsNonexistent(ItemVersionType.Server);

					if (linkedFolder.Mapping != null)
					{
						MarkMappingForRemoval(linkedFolder.Mapping.LocalPath);
					}

					break;
			}
		}

		/// <summary>
		/// Only when links exist for the path and none has a mapped server version does the first
		/// link receive the metadata. Example: two unmapped links give the first the metadata; one
		/// mapped link means nothing changes.
		/// </summary>
		private void AfterLinkedFolderCreatedOrRemoved(ServerPath path, FolderMetadata folderMetadata)
		{
			var linkedFolders = map.FindLinkedFolders(path).ToArray();

			if (!linkedFolders.Any())
			{
				return;
			}

			var serverMappedLinkedFolderExists = linkedFolders.Any(f => f.ServerVersion.IsMapped);

			if (serverMappedLinkedFolderExists)
			{
				return;
			}

			var firstLinkedFolder = linkedFolders.First();
			firstLinkedFolder.SetVersionMetadata(ItemVersionType.Server, folderMetadata);
		}

		private void DeleteShare(ServerPath targetPath)
		{
			shareInvitationManager.MarkInvitationForRemoval(targetPath);
		}

		private void UpdateShare(ShareInvitation shareInvitationDto)
		{
			shareInvitationManager.MarkInvitationForUpdate(shareInvitationDto);
		}

		/// <summary>
		/// The state is inherited from the parent's IsSyncEnabled, or is Enabled when there is no
		/// parent. An explicit setting on a folder's server key overrides it. The state is applied
		/// before recursing, so each child inherits from a parent already updated, and any state
		/// other than Enabled or Disabled throws.
		/// </summary>
		public void EnsureSelectiveSyncSettingsApplied(IInternalItem item)
		{
			var state = SelectiveSyncState.Enabled;

			if (item.ParentFolder != null)
			{
				state = item.ParentFolder.IsSyncEnabled ? SelectiveSyncState.Enabled : SelectiveSyncState.Disabled;
			}

			var folder = item as IInternalFolder;
			SelectiveSyncSetting setting;

			if (folder != null && selectiveSyncSettingsManager.TryGet(folder.GetServerKey(), out setting))
			{
				state = setting.SelectiveSyncState;
			}

			if (state == SelectiveSyncState.Enabled)
			{
				EnableItemSync(item);
			}
			else if (state == SelectiveSyncState.Disabled)
			{
				DisableItemSync(item);
			}
			else
			{
				throw new InvalidOperationException(string.Format("State '{0}' is not supported.", state));
			}

			if (folder != null)
			{
				folder.Children.ForEach(EnsureSelectiveSyncSettingsApplied);
			}
		}
	}
}
