/*
 * Helpers of the partial ItemUpdater that apply server and local changes to the in-memory item
 * map. Server changes go through RevisionedUpdate or RevisionedItemUpdate. These reject revisions
 * older than the file space's, record the modifier's event properties under the item key for
 * GetItemChangedEventArgs, run the update delegate, then may advance the stored revision. Local
 * changes go through UpdateLocalVersion, which is guarded by LocalRevision. Creation, removal and
 * in-place rename keep the map, the state provider, the processing queues and name conflicts in
 * step. Many steps only mark items for recalculation; ProcessMarkedItem later runs the state
 * machine for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Entities.Policies;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Policies;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    internal sealed partial class ItemUpdater
    {
        #region ApplyLinkedFolder

        /// <summary>
        /// Each permission is re-pointed at the target's link path before being set, and
        /// permissions already on the target are not cleared first.
        /// </summary>
        private void CopyLinkedFolderServerPermissions(IInternalLinkedFolder fromLinkedFolder, IInternalLinkedFolder toLinkedFolder)
        {
            foreach (var permission in fromLinkedFolder.Permissions)
                toLinkedFolder.SetPermission(permission.ChangePermissionLinkPath(toLinkedFolder.LinkPath));
        }

        #endregion

        #region ApplyItem

        /// <summary>
        /// Each source permission is rewritten to the target's server path, so the copies describe
        /// the target and not the source item.
        /// </summary>
        private void CopyServerPermissions(IInternalItem fromItem, IInternalItem toItem)
        {
            foreach (var permission in fromItem.Permissions)
                toItem.SetPermission(permission.ChangePermissionServerPath(toItem.ServerPath));
        }

        #endregion

        #region ApplyLinkedFolder

        private void CopyLinkedFolderServerPermissions(FolderDto fromFolderDto, IInternalLinkedFolder toLinkedFolder)
        {
            // The DTO's link path is only asserted to be present; the permissions are rewritten to
            // the target folder's own LinkPath.
            Guard.Assert(fromFolderDto.LinkPath != null, "fromFolderDto.LinkPath != null");
            foreach (var permission in fromFolderDto.Permissions)
                toLinkedFolder.SetPermission(permission.ChangePermissionLinkPath(toLinkedFolder.LinkPath));
        }

        #endregion

        #region ApplyItem

        /// <summary>
        /// DTO counterpart of the item-to-item copy above, with the same server path rewrite and no
        /// clearing of existing permissions.
        /// </summary>
        private void CopyServerPermissions(ItemDto fromItemDto, IInternalItem toItem)
        {
            foreach (var permission in fromItemDto.Permissions)
                toItem.SetPermission(permission.ChangePermissionServerPath(toItem.ServerPath));
        }

        #endregion

        private void UnmapItemsWithRemovedMapping(IInternalFolder mappedFolder)
        {
            // Items without a local path are skipped, so only the part of the subtree that was
            // actually mapped locally is changed.
            var allMappedItems = mappedFolder.GetItemWithDescendants(TraversalDirection.Down).Where(i => i.LocalPath != null).ToList();

            foreach (var item in allMappedItems)
            {
                // The old local path is read before the mapping changes, because the map needs it
                // to drop the item's entry under that key.
                var oldLocalPath = item.PathMapping.LocalPath;
                var newMapping = new PathMapping(item.ServerPath, null);
                item.UpdatePathMapping(newMapping);
                UnmapItemLocally(item);
                map.UpdateItemWithNewLocalPath(item, oldLocalPath);
            }

            // Only the mapped folder is marked for recalculation here, unlike
            // RemoveLocalPathForFolderAndDescendants, which marks every item.
            mappedFolder.MarkForRecalculation();
        }

        private void RemoveLocalPathForFolderAndDescendants(IInternalFolder mappedFolder)
        {
            // Unlike UnmapItemsWithRemovedMapping, this includes items that already have no local
            // path and marks each item for recalculation.
            var allMappedItems = mappedFolder.GetItemWithDescendants(TraversalDirection.Down).ToList();

            foreach (var item in allMappedItems)
            {
                var oldLocalPath = item.PathMapping.LocalPath;
                var newMapping = new PathMapping(item.ServerPath, null);
                item.UpdatePathMapping(newMapping);
                UnmapItemLocally(item);
                map.UpdateItemWithNewLocalPath(item, oldLocalPath);
                item.MarkForRecalculation();
            }
        }

        private ItemServerEventProperties GetItemServerEventProperties(GuidIdentity modifierIdentity,
                                                                       long revision,
                                                                       RevisionUpdateOption revisionUpdateOption,
                                                                       DateTime? eventDateTime = null)
        {
            // The client ID is attached only for PreserveRevision. Any other option passes null,
            // so the event properties name this client as origin only when the revision is kept.
            return new ItemServerEventProperties(modifierIdentity,
                                                 revisionUpdateOption == RevisionUpdateOption.PreserveRevision
                                                     ? configurationProvider.Configuration.ClientID
                                                     : (Guid?)null,
                                                 revision,
                                                 eventDateTime);
        }

        private ItemChangedEventArgs GetItemChangedEventArgs(ItemDto itemDto)
        {
            List<ItemServerEventProperties> itemServerEventProperties;
            var key = itemDto.GetServerKey();
            // Events with no modifier are never recorded (see AddEventProperties), so such keys
            // leave the list null and the args carry null.
            itemsEventDetails.TryGetValue(key, out itemServerEventProperties);

            if (itemServerEventProperties == null)
                return new ItemChangedEventArgs(itemDto, null);

            return new ItemChangedEventArgs(itemDto, itemServerEventProperties);
        }

        #region RevisionedUpdate

        private void RevisionedUpdate(Action update, FileSpace fileSpace, ItemServerEventProperties itemServerEventProperties,
                                                      RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemServerEventProperties, "itemServerEventProperties");

            // Example: with the file space at revision 10, revision 9 throws, while 10 or 11 is
            // accepted; an equal revision is allowed.
            var revision = itemServerEventProperties.Revision;

            if (fileSpace.HasServerRevision && revision < fileSpace.ServerRevision)
                throw new RevisionException("New server revision is less than the old one.");

            // File-space events are recorded under a Folder-type key built from the file space's
            // own server path.
            AddEventProperties(new ServerItemKey(fileSpace.ServerPath, fileSpace.ServerFileSpacePath, FileSystemEntryType.Folder),
                               itemServerEventProperties);

            // The revision is stored only after the update returns, so an exception from the
            // update leaves the file space revision unchanged.
            update();

            if (revisionUpdateOption == RevisionUpdateOption.UpdateRevision)
                fileSpace.SetServerRevision(revision);
        }

        #endregion

        #region RevisionedItemUpdate

        private void RevisionedItemUpdate(Action update, ServerItemKey itemKey, ItemServerEventProperties itemServerEventProperties,
                                                          RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemServerEventProperties, "itemServerEventProperties");

            // Throws ItemException when no file space is found, before any revision check.
            var fileSpace = GetFileSpace(itemKey.FileSpacePath);
            var revision = itemServerEventProperties.Revision;
            if (fileSpace.HasServerRevision && revision < fileSpace.ServerRevision)
                throw new RevisionException("New server revision is less than the old one.");

            var item = FindItemByServerItemKey(itemKey);
            // An item newer than the event is skipped, but the file space revision may still
            // advance. Example: file space 10, item 12, event 11 passes the file space check,
            // skips the update and, with UpdateRevision, sets the file space to 11.
            if (item != null && item.ServerVersion.Revision != null && revision < item.ServerVersion.Revision)
            {
                Logger.Debug("The revision {0} was already applied earlier to {1}.", revision, itemKey.Path);

                if (revisionUpdateOption == RevisionUpdateOption.UpdateRevision)
                    fileSpace.SetServerRevision(revision);

                return;
            }

            AddEventProperties(itemKey, itemServerEventProperties);

            update();

            // The item may have been null before the update that creates it; SetItemRevision looks
            // it up again in that case.
            SetItemRevision(item, itemKey, revision);

            if (revisionUpdateOption == RevisionUpdateOption.UpdateRevision)
                fileSpace.SetServerRevision(revision);
        }

        #endregion

        private void AddEventProperties(ServerItemKey itemKey, ItemServerEventProperties itemServerEventProperties)
        {
            // Only events with a modifier are kept; several events on the same key accumulate in
            // arrival order.
            if (itemServerEventProperties.ModifierIdentity == null)
                return;

            if (!itemsEventDetails.ContainsKey(itemKey))
                itemsEventDetails.Add(itemKey, new List<ItemServerEventProperties>());

            itemsEventDetails[itemKey].Add(itemServerEventProperties);
        }

        private void SetItemRevision(IInternalItem item, ServerItemKey itemKey, long revision)
        {
            if (item == null)
                item = FindItemByServerItemKey(itemKey);

            if (item != null)
            {
                // An item waiting for its server revision to be confirmed is marked for
                // recalculation before the revision is set.
                if (item.HasUnconfirmedServerRevision)
                    item.MarkForRecalculation();

                item.ServerVersion.SetRevision(revision);
            }
        }

        private GuidIdentity GetGrantorIdentity(ServerPath path)
        {
            var invitation = shareInvitationManager.GetInvitation(path);
            // Without an invitation the path's identity is cast to GuidIdentity, which throws
            // InvalidCastException if it is another identity type.
            return invitation == null ? (GuidIdentity)path.Identity : invitation.GrantorIdentity;
        }

        private IInternalItem FindItemByServerItemKey(ServerItemKey itemKey)
        {
            // A path can match several items, so file space and entry type must also match; the
            // first such item wins.
            return map.FindItems(itemKey.Path).FirstOrDefault(i => i.ServerFileSpacePath == itemKey.FileSpacePath && i.GetFileSystemEntryType() == itemKey.Type);
        }

        private FileSpace GetFileSpace(ServerPath path)
        {
            // Throws instead of returning null, so callers can use the result without a check.
            var fileSpace = map.FindFileSpace(path);
            if (fileSpace == null)
                throw new ItemException("Cannot find file space.", path);

            return fileSpace;
        }

        private void SetItemServerTag(ServerItemKey itemKey, string tagName)
        {
            // An item not in the map is ignored without error.
            var item = map.FindMappedItem(itemKey);
            if (item == null)
                return;

            var serverTags = item.ServerVersion.Metadata.Tags;
            var tags = serverTags == null ? new List<string>() : serverTags.ToList();

            tags.Add(tagName);
            // The change goes through SetVersionMetadata, so followed-tag handling and name
            // conflict updates also run for the new tag.
            SetVersionMetadata(item, ItemVersionType.Server, GetNewMetadataWithTag(item.ServerVersion.Metadata, tags.ToArray()));
        }

        #region UpdateLocalVersion

        private void UpdateLocalVersion(Action update, LocalItemKey itemKey, LocalRevision originalRevision,
                                                        RevisionUpdateOption revisionUpdateOption)
        {
            // The caller passes the LocalRevision it read earlier; any increment since then makes
            // this throw before anything is changed.
            if (originalRevision != LocalRevision)
                throw new RevisionException("Local revision has changed.");

            var fileSpace = map.FindFileSpaceByItem(itemKey);
            if (fileSpace == null)
                throw new ItemException("Cannot find file space.", itemKey.Path);

            update();

            // Incrementing after the update makes any other caller holding the older revision fail
            // its own check.
            if (revisionUpdateOption == RevisionUpdateOption.UpdateRevision)
                IncrementLocalRevision();
        }

        #endregion

        #region GetOrCreateItemByKey

        private IInternalItem GetOrCreateItemByKey<TPath>(ItemKeyBase<TPath> itemKey, ItemVersionType versionType) where TPath : Path
        {
            var existingItem = map.FindMappedItem(itemKey);
            Logger.Trace("Mapped item with key: {0} already exist. Reusing it.", itemKey);
            // A new item is created only when no mapped item exists for the key; CreateNewItem can
            // throw if the parent is missing.
            return existingItem ?? CreateNewItem(itemKey, versionType);
        }

        #endregion

        private void SetVersionMetadata(IInternalItem item, ItemVersionType versionType, FileSystemEntryMetadata newMetadata)
        {
            Logger.Trace("Set {0} metadata for {1}: {2}", versionType, item, newMetadata);
            // The previous metadata is captured before the set so the alternate-name index and the
            // followed-tag transition can compare old and new.
            var previousMetadata = item.InternalGetVersion(versionType).Metadata;

            item.SetVersionMetadata(versionType, newMetadata);

            if (versionType == ItemVersionType.Local)
            {
                map.UpdateItemWithNewAlternateName(item, previousMetadata.AlternateName);
            }

            if (versionType == ItemVersionType.Server)
            {
                // Only the concrete Folder type is checked here, not IInternalFolder.
                var folder = item as Folder;
                if (folder != null)
                {
                    // Mark all descendants as followed if the folder is followed now
                    if (!previousMetadata.HasTag("my:$followed") && newMetadata.HasTag("my:$followed"))
                    {
                        // On becoming followed, IsFollowed is set across the folder's downward
                        // subtree and the folder is marked dirty.
                        folder.GetItemWithDescendants(TraversalDirection.Down)
                            .ForEach(di => di.IsFollowed = true);
                        folder.MarkDirty();
                    }

                    // Remove followed flag if the folder is not followed anymore
                    if (previousMetadata.HasTag("my:$followed") && !newMetadata.HasTag("my:$followed"))
                    {
                        // On losing the followed tag, the folder's own flag is cleared first, then
                        // RemoveFolderFollowedFlag runs for it.
                        folder.IsFollowed = false;
                        RemoveFolderFollowedFlag(folder);
                        folder.MarkDirty();
                    }
                }
            }

            // Name conflicts are refreshed for every version type, not only local.
            nameConflictManager.UpdateNameConflicts(item);
        }

        #region CreateNewItem

        private IInternalItem CreateNewItem<TPath>(ItemKeyBase<TPath> itemKey, ItemVersionType versionType) where TPath : Path
        {
            Logger.Trace("Create new item {0}: {1}", itemKey, versionType);
            // Preconditions, each failing with ItemException: the key has a parent key, the parent
            // is a mapped folder, and the parent's version of the same type exists.
            var parentKey = itemKey.GetParentKey();
            if (parentKey == null)
                throw new ItemException("Cannot get parent key.", itemKey.Path);

            var parentFolder = map.FindMappedItem(parentKey) as IInternalFolder;
            if (parentFolder == null)
                throw new ItemException("Cannot create new item. Parent folder item not found.", parentKey.Path);

            if (parentFolder.InternalGetVersion(versionType).State != ItemVersionState.Exists)
                throw new ItemException(string.Format("Cannot create new item. Parent folder {0} version does not exist.", versionType),
                                        parentFolder);

            var itemId = Guid.NewGuid();
            // The new item's mapping is the parent's mapping plus the key's name, with a freshly
            // generated ID.
            var item = itemFactory.CreateItem(itemId,
                                              parentFolder.PathMapping.Append(itemKey.Path.Name),
                                              itemKey.Type,
                                              parentFolder);
            // The new item and its ancestors are marked for recalculation as soon as it exists.
            item.MarkItemAndAncestorsForRecalculation();

            // Set up IsSyncEnabled flag
            if (versionType == ItemVersionType.Server)
            {
                // Server item has the same IsSyncEnabled flag as its parent
                item.IsSyncEnabled = item.ParentFolder.IsSyncEnabled;
            }
            else if (versionType == ItemVersionType.Local)
            {
                // New local item is always IsSyncEnabled by default
                item.IsSyncEnabled = true;

                // A local folder created under a sync-disabled parent gets an explicit Enabled
                // selective sync setting, matching the IsSyncEnabled = true just set.
                if (itemKey.Type == FileSystemEntryType.Folder && !item.ParentFolder.IsSyncEnabled)
                {
                    selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(item.ServerPath, item.ServerFileSpacePath,
                                                                                      SelectiveSyncState.Enabled));
                }
            }

            // An item created from one side has the other side's version marked as nonexistent
            // when ShouldMap says that side should be mapped.
            if (versionType == ItemVersionType.Server)
            {
                if (ShouldMapLocalVersion(item))
                    item.MarkVersionAsNonexistent(ItemVersionType.Local);
            }
            else if (versionType == ItemVersionType.Local)
            {
                if (ShouldMapServerVersion(item))
                    item.MarkVersionAsNonexistent(ItemVersionType.Server);
            }

            return item;
        }

        #endregion

        private void MarkMappingForRemoval(Mapping mappingToUpdate)
        {
            // Order matters: the mapping is flagged, stored in the map and persisted before its
            // folder subtree is unmapped.
            Logger.Debug("Marking mapping '{0}' to '{1}' for removal.", mappingToUpdate.ServerPath, mappingToUpdate.LocalPath);
            mappingToUpdate.MarkForRemoval();
            map.UpdateMapping(mappingToUpdate);
            mappingSettingsManager.AddOrUpdate(MappingSettingMapper.ToMappingSetting(mappingToUpdate));

            var mappedFolder = map.FindMappedItem<IInternalFolder>(mappingToUpdate.ServerPath, mappingToUpdate.FileSpacePath);
            UnmapItemsWithRemovedMapping(mappedFolder);
        }

        #region ProcessMarkedItem

        private void ProcessMarkedItem(IInternalItem item)
        {
            // Clearing the flag before the run keeps any mark made during the state machine run.
            // Items flagged ShouldBeRemoved are removed after every recalculation.
            item.ShouldRecalculateState = false;
            itemStateMachineManager.RecalculateItemState(item);
            item.CompleteRecalculation();
            TryRemoveItems();
        }

        #endregion

        #region RefreshDoesMatchPolicy

        private void RefreshDoesMatchPolicy(IInternalItem item)
        {
            // Ignored items keep their previous DoesMatchPolicy value, so IsIgnored should be
            // refreshed before this, as RenameItemInPlace does.
            if (item.IsIgnored)
            {
                Logger.Debug("Item '{0}' is ignored due to file system filtering.", item.ServerPath);
                return;
            }

            // Policy is checked against the effective server path, and anything that is not a
            // folder is treated as a file.
            item.DoesMatchPolicy = syncScheduleProvider.DoesItemMatchPolicy(
                new SyncableItem(item.PathMapping,
                                 item.EffectiveServerPath,
                                 item is IInternalFolder ? FileSystemEntryType.Folder : FileSystemEntryType.File));
        }

        #endregion

        #region RefreshIsIgnored

        private void RefreshIsIgnored(IInternalItem item)
        {
            item.IsIgnored = fileSystemEntryFilter.ShouldIgnore(item);
        }

        #endregion

        #region MarkVersionAsNonexistent

        private void MarkVersionAsNonexistent<TPath>(ItemKeyBase<TPath> itemKey, ItemVersionType versionType,
                                                                      ItemServerEventProperties eventProperties = null)
            where TPath : Path
        {
            Logger.Trace("Mark {0} version as non-existent for {1}", versionType, itemKey);
            var item = map.FindMappedItem(itemKey);
            if (item != null)
            {
                if (eventProperties != null)
                    eventProperties.OriginalItemDto = item.ConvertToDto();

                // A server version, or a mapped local version, is marked nonexistent directly. An
                // unmapped local version uses a separate path, and nothing is done when it has a
                // name conflict.
                if (item.LocalVersion.IsMapped || versionType == ItemVersionType.Server)
                {
                    // Mark mapped version as non-existent
                    item.MarkVersionAsNonexistent(versionType);
                }
                else if (!item.HasNameConflict)
                {
                    item.MarkNotMappedLocalVersionAsNonexistent();
                }
            }
        }

        #endregion

        #region MarkNotMappedLocalVersionAsNonexistent

        private void MarkNotMappedLocalVersionAsNonexistent(LocalItemKey itemKey)
        {
            // Unlike FindMappedItem, this searches only items whose local version is not mapped,
            // matching both local path and entry type.
            var item = map.FindItems(ItemQueries.Create().Where(i => i.LocalPath == itemKey.Path &&
                                                                     i.GetFileSystemEntryType() == itemKey.Type &&
                                                                     !i.LocalVersion.IsMapped).BuildWithDefaultOptions()).FirstOrDefault();
            if (item != null)
                item.MarkNotMappedLocalVersionAsNonexistent();
        }

        #endregion

        #region UnmapItemWithSubtreeLocally

        private void UnmapItemWithSubtreeLocally(LocalItemKey itemKey)
        {
            var existingItem = map.FindMappedItem(itemKey);
            if (existingItem != null)
            {
                // Pending moves in the subtree are broken before any local version is unmapped.
                BreakPendingMovesInSubTree(existingItem);

                foreach (var item in existingItem.GetItemWithDescendants(TraversalDirection.Down))
                {
                    item.MarkVersionAsNotMapped(ItemVersionType.Local);
                    // Each item in the subtree also loses WasSynced.
                    item.WasSynced = false;
                }
            }
        }

        #endregion

        private void MarkLocalVersionAsNotMapped(LocalItemKey itemKey)
        {
            var item = map.FindMappedItem(itemKey);
            if (item != null)
                item.MarkVersionAsNotMapped(ItemVersionType.Local);
        }

        private void MarkNonexistentLocalVersionAsNotMapped(LocalItemKey itemKey)
        {
            var item = map.FindMappedItem(itemKey);
            // Only a local version already in DoesNotExist is unmapped; existing versions are left
            // mapped.
            if (item != null && item.LocalVersion.State == ItemVersionState.DoesNotExist)
                item.MarkVersionAsNotMapped(ItemVersionType.Local);
        }

        #region TryRemoveItems

        private void TryRemoveItems()
        {
            if (!itemStateProvider.ItemsToRemove.Any()) return;

            // Only ShouldBeRemoved items are removed, deepest first by server segment count, for
            // example /a/b/c (3) before /a/b (2). The snapshot lets removals change the provider
            // during the loop.
            itemStateProvider.ItemsToRemove.Values
                .Where(i => i.State == ItemState.ShouldBeRemoved)
                .OrderByDescending(i => i.ServerPath.SegmentCount)
                .ToList()
                .ForEach(RemoveItem);
        }

        private void RemoveItem(IInternalItem item)
        {
            // The state provider and processing queue are cleared only if the map actually held
            // the item; the other cleanup steps run either way.
            if (map.RemoveItem(item.ID))
            {
                itemStateProvider.RemoveItem(item.ID);
                itemProcessingManager.RemoveItem(item.ID);
            }
            selectiveSyncSettingsManager.Remove(item.GetServerKey());

            if (item is LinkedFolder)
            {
                map.RemoveLinkedFolder(item.ID);
                // Removing a linked folder also drops it from the linked folder registry and runs
                // AfterLinkedFolderCreatedOrRemoved with default metadata.
                AfterLinkedFolderCreatedOrRemoved(item.ServerPath, FolderMetadata.Default);
            }
            if (item.ParentFolder != null)
                item.ParentFolder.RemoveChild(item.ID);
            nameConflictManager.UpdateNameConflicts(item);

            // Freeing a local path lets other items sharing it try to map their local version.
            if (item.LocalPath != null)
                TryMapLocalVersions(item.LocalPath);

            var itemDto = item.ConvertToDto();
            // Each removed item's DTO is recorded once per ID; a second removal of the same ID
            // keeps the first DTO.
            if (!removedItems.ContainsKey(itemDto.ID))
                removedItems.Add(itemDto.ID, itemDto);
        }

        #endregion

        #region RenameItemInPlace

        private void RenameItemInPlace(IInternalItem item, string newName)
        {
            var folderToRename = item as IInternalFolder;
            // A folder is renamed together with its whole subtree, read with
            // TraversalDirection.Up; a file renames alone.
            var renamedItems = (folderToRename == null
                                    ? item.AsEnumerable()
                                    : folderToRename.GetItemWithDescendants(TraversalDirection.Up)).ToArray();

            // All items leave the map first so the old paths are freed before any renamed entry is
            // re-added, and other items on those old local paths may map.
            foreach (var itemToRemove in renamedItems)
            {
                if (map.RemoveItem(itemToRemove.ID))
                {
                    itemStateProvider.RemoveItem(itemToRemove.ID);
                    itemProcessingManager.RemoveItem(itemToRemove.ID);
                }
                nameConflictManager.UpdateNameConflicts(itemToRemove);
                TryMapLocalVersions(itemToRemove.LocalPath);
            }

            // Every item in the subtree shares the renamed item's prefix, so one segment index
            // fits all. Example: renaming /a/b to c replaces index 1, so /a/b/x becomes /a/c/x.
            int serverNameSegmentIndex = item.ServerPath.Count() - 1;
            int localNameSegmentIndex = item.LocalPath.Count() - 1;

            // Re-adding runs in the reverse of the removal order.
            foreach (var itemToRename in renamedItems.Reverse())
            {
                var newMapping = new PathMapping(itemToRename.ServerPath.ReplaceSegment(serverNameSegmentIndex, newName),
                                                 itemToRename.LocalPath.ReplaceSegment(localNameSegmentIndex, newName));
                itemToRename.Rename(newMapping);
                map.AddItem(itemToRename);
                // ToArray is needed because removing and setting permissions changes the
                // collection being looped over.
                foreach (var permission in itemToRename.Permissions.ToArray())
                {
                    itemToRename.RemovePermission(permission.Identity);
                    itemToRename.SetPermission(permission.ChangePermissionServerPath(newMapping.ServerPath));
                }

                nameConflictManager.UpdateNameConflicts(itemToRename);
                TryMapLocalVersions(itemToRename.LocalPath);
                RefreshIsIgnored(itemToRename);
                RefreshDoesMatchPolicy(itemToRename);
                // LastSavedState is reset, and the item is filed again in the processing queues,
                // since it was taken out of them above.
                itemToRename.LastSavedState = ItemState.Initial;
                itemProcessingManager.CalculateItemProcessingState(itemToRename);
            }
        }

        #endregion

        #region TryMapLocalVersion

        private void TryMapLocalVersion(IInternalItem item)
        {
            // Mapping is skipped in these cases: already mapped, parent not locally mapped, linked
            // folders, sync disabled, or a move still pending in either direction.
            if (item.LocalVersion.IsMapped || (item.ParentFolder != null && !item.ParentFolder.LocalVersion.IsMapped) ||
                item is LinkedFolder || !item.IsSyncEnabled || item.PendingMoveFrom != null ||
                item.PendingMoveTo != null)
                return;

            if (DoTryMapLocalVersion(item))
            {
                var folder = item as IInternalFolder;
                if (folder != null)
                {
                    // After a successful map, descendants and the item with its ancestors are
                    // marked for recalculation.
                    folder.GetDescendants(TraversalDirection.Up).ForEach(descendant => descendant.MarkForRecalculation());
                }

                item.MarkItemAndAncestorsForRecalculation();
            }
        }

        private void TryMapLocalVersions(LocalPath localPath)
        {
            map.FindItems(localPath).ForEach(TryMapLocalVersion);
        }

        private bool DoTryMapLocalVersion(IInternalItem item)
        {
            // Mapping here means marking the local version as nonexistent, so it is tracked as
            // missing until seen locally.
            if (!ShouldMapLocalVersion(item))
                return false;

            // After mapping occurred proceed with child elements
            item.MarkVersionAsNonexistent(ItemVersionType.Local);
            var folder = item as IInternalFolder;
            if (folder != null)
            {
                // Descendants are tried recursively; their results are ignored, so one child that
                // should not map does not stop its siblings.
                folder.GetDescendants(TraversalDirection.Down).ForEach(descendant => DoTryMapLocalVersion(descendant));
            }

            return true;
        }

        #endregion

        private IEnumerable<IInternalItem> GetConflictingItems(IInternalItem item)
        {
            // Lazy query of other items sharing this item's local path; the item itself is
            // excluded by ID.
            return map.FindItems(item.LocalPath).Where(i => i.ID != item.ID);
        }
    }
}
