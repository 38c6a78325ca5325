/*
 * Tracks and resolves moves in which one item is the source and another is the target, linked
 * through PendingMoveTo and PendingMoveFrom. A move is started by creating the target item, and
 * committed by copying version metadata to the target and marking the source version nonexistent.
 * It is broken by undoing the mapping on both sides. Local operations run inside
 * UpdateLocalVersion, keyed by the old item's local key and revision; server operations run inside
 * RevisionedUpdate with the file space and event properties. Every start, commit, break and copy
 * path marks both items, their descendants and their ancestors for recalculation. Commit and break
 * also clear the move links on both subtrees. Linked-folder target renames and metadata helpers
 * for tags and unmapping sit alongside.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Personalization;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    internal sealed partial class ItemUpdater
    {
        /// <summary>
        /// Recursive: the check applies to the folder passed in as well, so a tagged top folder
        /// changes nothing. Below it, direct files lose IsFollowed and subfolders recurse, and any
        /// subfolder with its own followed tag keeps its whole subtree untouched. The folder's own
        /// flag is never changed here.
        /// </summary>
        private static void RemoveFolderFollowedFlag(Folder item)
        {
            if (item.HasIsFollowedTag)
            {
                return;
            }
            item.Children.OfType<File>().ForEach(f => f.IsFollowed = false);
            item.Children.OfType<Folder>().ForEach(RemoveFolderFollowedFlag);
        }

        /// <summary>
        /// Dispatches on the runtime type of the metadata to build a new object that differs only
        /// in its tags; the metadata passed in is not modified.
        /// </summary>
        private static FileSystemEntryMetadata GetNewMetadataWithTag(FileSystemEntryMetadata metadata, string[] tags)
        {
            return Switch<FileSystemEntryMetadata>.OnType(metadata)
                .Case((FolderMetadata f) => GetNewFolderMetadataWithTag(f, tags))
                .Case((FileMetadata f) => GetNewFileMetadataWithTag(f, tags))
                .Result;
        }

        /// <summary>
        /// Carries every file field over unchanged and swaps in the given tags.
        /// </summary>
        private static FileSystemEntryMetadata GetNewFileMetadataWithTag(FileMetadata fileMetadata, string[] tags)
        {
            return new FileMetadata(
                fileMetadata.CreationDate,
                fileMetadata.LastModifiedDate,
                fileMetadata.Size,
                fileMetadata.Hash,
                fileMetadata.VersionNumber,
                fileMetadata.AlternateName,
                tags);
        }

        private static FileSystemEntryMetadata GetNewFolderMetadataWithTag(FolderMetadata folderMetadata, string[] tags)
        {
            return new FolderMetadata(folderMetadata.CreationDate, folderMetadata.AlternateName, tags);
        }

        /// <summary>
        /// Used when external device (OS) operation has to be reverted.
        /// Sets item version and mapping immediately to nonexistent and it must be synced again.
        /// </summary>
        /// <param name="internalItem">Item to revert</param>
        private static void UnmapItemLocally(IInternalItem internalItem)
        {
            // A File gets the default file metadata and any other item gets the default folder
            // metadata, so the local version's kind still matches the item.
            internalItem.SetVersionMetadata(ItemVersionType.Local,
                internalItem is File ? FileMetadata.Default : (FileSystemEntryMetadata) FolderMetadata.Default);
            internalItem.MarkVersionAsNotMapped(ItemVersionType.Local);
            // Clearing the sync history together with the mapping makes the item look never
            // synced, so it is synced again from scratch.
            internalItem.WasSynced = false;
        }

        /// <summary>
        /// An item can be the target of one pending move and the source of another, so both links
        /// are checked. The incoming one is broken first; breaking it clears the links on the other
        /// item, not this item's PendingMoveTo, so the second check still sees the outgoing link.
        /// </summary>
        private void BreakPendingMovesWhenPossible(IInternalItem item)
        {
            if (item.PendingMoveFrom != null)
            {
                BreakPendingMove(item.PendingMoveFrom, item);
            }
            if (item.PendingMoveTo != null)
            {
                BreakPendingMove(item, item.PendingMoveTo);
            }
        }

        private void BreakPendingMove(IInternalItem fromItem, IInternalItem toItem)
        {
            // The two items must point at each other; a one-sided link means the move state is
            // inconsistent.
            Guard.Assert(fromItem.PendingMoveTo == toItem, "fromItem.PendingMoveTo == toItem");
            Guard.Assert(toItem.PendingMoveFrom == fromItem, "toItem.PendingMoveFrom == fromItem");

            // The kind of move is chosen only from the four mapping flags. Source mapped locally
            // but not on the server, with a target mapped on the server but not locally, goes to
            // the local break. The mirror pattern goes to the server break. Every other
            // combination throws.
            if (fromItem.LocalVersion.IsMapped && !fromItem.ServerVersion.IsMapped
                && !toItem.LocalVersion.IsMapped && toItem.ServerVersion.IsMapped)
            {
                BreakPendingLocalMove(fromItem, toItem);
            }
            else if (!fromItem.LocalVersion.IsMapped && fromItem.ServerVersion.IsMapped
                && toItem.LocalVersion.IsMapped && !toItem.ServerVersion.IsMapped)
            {
                BreakPendingServerMove(fromItem, toItem);
            }
            else
            {
                // FL/FS are the source's local and server states, TL/TS the target's, so the
                // message shows exactly which mapping pattern was rejected.
                throw new System.InvalidOperationException("Unsupported move configuration. " +
                    string.Format("FromItem: {0}, ", fromItem.PathMapping) +
                    string.Format("ToItem: {0}, ", toItem.PathMapping) +
                    string.Format("FL: {0}, ", fromItem.LocalVersion.State) +
                    string.Format("FS: {0}, ", fromItem.ServerVersion.State) +
                    string.Format("TL: {0}, ", toItem.LocalVersion.State) +
                    string.Format("TS: {0}", toItem.ServerVersion.State));
            }
        }

        /// <summary>
        /// Returns false and changes nothing when no item holds targetItem's key for this version
        /// type, or when the holder is targetItem itself. Otherwise the holder's version data is
        /// moved into the tree at the key and true is returned.
        /// </summary>
        private bool TryMergeWithMappedItem(IInternalItem targetItem, ItemVersionType versionType, bool resetSyncHistory)
        {
            var mappedItem = versionType == ItemVersionType.Local
                ? this.map.FindMappedItem(targetItem.GetLocalKey())
                : this.map.FindMappedItem(targetItem.GetServerKey());
            if (mappedItem != null && mappedItem != targetItem)
            {
                Logger.Debug("Merging {0} metadata from item '{1}' to item '{2}'", versionType, mappedItem, targetItem);
                // A DTO snapshot of the holder, plus any descendants whose version of this type
                // exists, is taken before versions are unmapped or cleared. This lets the copied
                // data come from the state before the merge. Example: holder folder with children
                // a (exists) and b (nonexistent) yields DTOs for the folder and a only.
                var itemsToMoveDataFrom = new List<ItemDto> {mappedItem.ConvertToDto()};
                var internalFolder = mappedItem as IInternalFolder;
                if (internalFolder != null)
                {
                    itemsToMoveDataFrom.AddRange(internalFolder.GetDescendants(TraversalDirection.Down)
                        .Where(i => i.InternalGetVersion(versionType).State == ItemVersionState.Exists)
                        .Select(x => x.ConvertToDto()));
                }

                mappedItem.MarkVersionAsNotMapped(versionType);
                // The traversal is materialized so the full set of items is fixed before any
                // version is changed. resetSyncHistory decides whether the cleared items also lose
                // WasSynced.
                foreach (var i in targetItem.GetItemWithDescendants(TraversalDirection.Down).ToList())
                {
                    i.MarkVersionAsNonexistent(versionType);
                    if (resetSyncHistory)
                    {
                        i.WasSynced = false;
                    }
                }
                // Each snapshot is copied into the item resolved or created for its key, so the
                // target tree ends up with the holder's version data.
                foreach (var itemToMoveData in itemsToMoveDataFrom)
                {
                    var item = versionType == ItemVersionType.Local
                        ? GetOrCreateItemByKey(itemToMoveData.GetLocalKey(), versionType)
                        : GetOrCreateItemByKey(itemToMoveData.GetServerKey(), versionType);
                    CopyItemVersion(versionType, itemToMoveData, item);
                }
                mappedItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                targetItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Revert local version of move, but keep server version of move if it's there
        /// </summary>
        private void BreakPendingLocalMove(IInternalItem fromItem, IInternalItem toItem)
        {
            if (!IsPendingLocalMove(fromItem, toItem))
            {
                throw new System.InvalidOperationException(string.Format("Items are not in pending local move state. Source: {0}; Target: {1}", fromItem, toItem));
            }

            Logger.Debug("Breaking pending local move from '{0}' to '{1}'", fromItem.PathMapping, toItem.PathMapping);
            // Source side: its server version is taken from whichever other item holds its server
            // key. If none does, the server version is marked nonexistent on the whole source
            // subtree. Sync history is kept.
            if (!TryMergeWithMappedItem(fromItem, ItemVersionType.Server, false))
            {
                fromItem.GetItemWithDescendants(TraversalDirection.Down)
                    .ForEach(i => i.MarkVersionAsNonexistent(ItemVersionType.Server));
            }
            // Target side: its local version is merged the same way, but with sync history reset.
            // If nothing holds the key, the local version is cleared on the subtree and WasSynced
            // reset, so the target is synced again.
            if (!TryMergeWithMappedItem(toItem, ItemVersionType.Local, true))
            {
                Logger.Debug("Mapping local version of '{0}'", toItem);
                toItem.GetItemWithDescendants(TraversalDirection.Down)
                    .ForEach(i =>
                    {
                        i.MarkVersionAsNonexistent(ItemVersionType.Local);
                        i.WasSynced = false;
                    });
            }
            // Links are cleared on every descendant too, because a folder move links whole
            // subtrees.
            fromItem.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveTo = null);
            toItem.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveFrom = null);

            fromItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
            toItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
        }

        /// <summary>
        /// Mirror of the local break with Local and Server swapped. The source's local version is
        /// merged or cleared without touching history. The target's server version is merged or
        /// cleared with sync history reset.
        /// </summary>
        private void BreakPendingServerMove(IInternalItem fromItem, IInternalItem toItem)
        {
            if (!IsPendingServerMove(fromItem, toItem))
            {
                throw new System.InvalidOperationException(string.Format("Items are not in pending server move state. Source: {0}; Target: {1}", fromItem, toItem));
            }

            Logger.Debug("Breaking pending server move from '{0}' to '{1}'", fromItem.PathMapping, toItem.PathMapping);
            if (!TryMergeWithMappedItem(fromItem, ItemVersionType.Local, false))
            {
                fromItem.GetItemWithDescendants(TraversalDirection.Down)
                    .ForEach(i => i.MarkVersionAsNonexistent(ItemVersionType.Local));
            }
            if (!TryMergeWithMappedItem(toItem, ItemVersionType.Server, true))
            {
                toItem.GetItemWithDescendants(TraversalDirection.Down)
                    .ForEach(i =>
                    {
                        i.MarkVersionAsNonexistent(ItemVersionType.Server);
                        i.WasSynced = false;
                    });
            }
            fromItem.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveTo = null);
            toItem.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveFrom = null);

            fromItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
            toItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
        }

        /// <summary>
        /// Applies a local move with no pending link: the old item's local version and its subtree
        /// are cloned under the new parent with the new name. Then the old local version is marked
        /// nonexistent, all inside one local update.
        /// </summary>
        private void CopyAndDeleteLocalMetadata(IInternalItem oldItem, IInternalFolder newParentFolder, string newName,
            LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            UpdateLocalVersion(() =>
            {
                var newItem = CloneItemVersionRecursively(oldItem, ItemVersionType.Local, newParentFolder, newName, false, false);

                oldItem.MarkVersionAsNonexistent(ItemVersionType.Local);

                oldItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                newItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }, oldItem.GetLocalKey(), originalRevision, revisionUpdateOption);
        }

        /// <summary>
        /// newItem is assigned inside the update delegate, so the method returns the pending target
        /// created there. The old item is left mapped until the move is committed or broken.
        /// </summary>
        private IInternalItem StartLocalMove(IInternalItem oldItem, IInternalFolder newParentFolder, string newName,
            LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            IInternalItem newItem = null;

            UpdateLocalVersion(() =>
                {
                    newItem = this.CreatePendingLocalMove(oldItem, newParentFolder, newName);
                    oldItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                    newItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                }, oldItem.GetLocalKey(), originalRevision, revisionUpdateOption);

            return newItem;
        }


        /// <summary>
        /// Completes a local move inside one local update; the order matters because the old
        /// metadata must be copied before the old local version is cleared.
        /// </summary>
        private void CommitLocalMove([NotNull] IInternalItem oldItemWithPendingMove, [NotNull] IInternalItem newItemWithPendingMove,
            LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Logger.Debug("Committing local move from '{0}' to '{1}'.", oldItemWithPendingMove.PathMapping, newItemWithPendingMove.PathMapping);

            UpdateLocalVersion(() =>
                {
                    // If another item already holds the target's local key, that item's data is
                    // merged in and the old item's metadata is not copied. Otherwise the old
                    // item's local version and sync history are applied to the target.
                    if (!TryMergeWithMappedItem(newItemWithPendingMove, ItemVersionType.Local, false))
                    {
                        ApplyMetadata(ItemVersionType.Local, oldItemWithPendingMove, newItemWithPendingMove);
                    }

                    MarkLocalVersionAsNonexistent(oldItemWithPendingMove.GetLocalKey(), originalRevision,
                        revisionUpdateOption, true);

                    oldItemWithPendingMove.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveTo = null);
                    newItemWithPendingMove.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveFrom = null);

                    oldItemWithPendingMove.MarkItemAndDescendantsAndAncestorsForRecalculation();
                    newItemWithPendingMove.MarkItemAndDescendantsAndAncestorsForRecalculation();

                }, oldItemWithPendingMove.GetLocalKey(), originalRevision, revisionUpdateOption);
        }

        /// <summary>
        /// Only newPath.Name is used; the location comes from newParentFolder, which the caller
        /// must resolve to match newPath.
        /// </summary>
        private IInternalItem StartServerMove(IInternalItem oldItem, ServerPath newPath, IInternalFolder newParentFolder,
            RevisionUpdateOption revisionUpdateOption, FileSpace fileSpace, ItemServerEventProperties eventProperties)
        {
            IInternalItem newItem = null;
            RevisionedUpdate(() =>
            {
                newItem = CreatePendingServerMove(oldItem, newParentFolder, newPath.Name);

                oldItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                newItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }, fileSpace, eventProperties, revisionUpdateOption);

            return newItem;
        }

        /// <summary>
        /// Re-keys a linked folder and its whole tree to a new server path while keeping each local
        /// path. The cast throws if oldItem is not a linked folder. Items are first removed from
        /// the map, and from the state and processing managers only when the map held them. They
        /// are then re-added in the reverse of the removal order.
        /// </summary>
        private void RenameLinkTarget(IInternalItem oldItem, ServerPath newPath,
            RevisionUpdateOption revisionUpdateOption, FileSpace fileSpace, ItemServerEventProperties eventProperties)
        {
            var oldLinkedFolder = (IInternalLinkedFolder)oldItem;
            Logger.Debug("Renaming link target from '{0}' to '{1}'", oldLinkedFolder.ServerPath, newPath);
            RevisionedUpdate(
                () =>
                {
                    var itemsToRemove = oldItem.GetItemWithDescendants(TraversalDirection.Up).ToArray();
                    foreach (var item in itemsToRemove)
                    {
                        var linkedFolder = item as LinkedFolder;
                        if (linkedFolder != null)
                        {
                            map.RemoveLinkedFolder(linkedFolder.ID);
                        }
                        if (map.RemoveItem(item.ID))
                        {
                            itemStateProvider.RemoveItem(item.ID);
                            itemProcessingManager.RemoveItem(item.ID);
                        }
                    }

                    // Read before the loop below renames the linked folder itself, since the
                    // folder is among itemsToRemove; read later, it would already be the new path
                    // and the prefix arithmetic would fail.
                    var oldPath = oldLinkedFolder.ServerPath;
                    var targetPath = newPath;

                    foreach (var child in itemsToRemove.Reverse())
                    {
                        // The old key is captured before Rename so the selective sync setting
                        // stored under it can still be found.
                        var oldKey = child.GetServerKey();
                        // The old link path prefix is replaced by newPath. Example: old link /A/B
                        // (2 segments), child /A/B/c/d skips 2 segments to c/d and becomes
                        // newPath/c/d.
                        var newItemPath = newPath.Append(child.ServerPath.Skip(oldPath.SegmentCount));
                        var newMapping = new PathMapping(newItemPath, child.LocalPath);
                        child.Rename(newMapping);
                        map.AddItem(child);
                        var linked = child as LinkedFolder;
                        if (linked != null)
                        {
                            map.AddLinkedFolder(linked);
                        }
                        SelectiveSyncSetting setting;
                        if (child is IInternalFolder && this.selectiveSyncSettingsManager.TryGet(oldKey, out setting))
                        {
                            this.selectiveSyncSettingsManager.Remove(oldKey);
                            // The setting is moved to the new key, and newPath is recorded as the
                            // file space path.
                            this.selectiveSyncSettingsManager.AddOrUpdate(
                                new SelectiveSyncSetting(newItemPath, targetPath, setting.SelectiveSyncState));
                        }
                        // Permissions are copied to an array first because each one is removed and
                        // re-added with its server path pointed at newPath.
                        foreach (var permission in child.Permissions.ToArray())
                        {
                            child.RemovePermission(permission.Identity);
                            child.SetPermission(permission.ChangePermissionServerPath(newPath));
                        }

                        this.nameConflictManager.UpdateNameConflicts(child);
                        this.RefreshIsIgnored(child);
                        this.RefreshDoesMatchPolicy(child);

                        // Resetting the saved state to Initial lets the processing state be
                        // recalculated fresh for the new path.
                        child.LastSavedState = StateMachine.ItemState.Initial;

                        this.itemProcessingManager.CalculateItemProcessingState(child);
                    }
                    Logger.Debug("Renamed {0} items", itemsToRemove.Length);

                    oldLinkedFolder.MarkItemAndDescendantsAndAncestorsForRecalculation();
                }, fileSpace, eventProperties, revisionUpdateOption);
        }

        /// <summary>
        /// Server counterpart of CopyAndDeleteLocalMetadata: the server version and subtree are
        /// cloned under the new parent and name, then the old server version is marked nonexistent,
        /// inside one revisioned update.
        /// </summary>
        private void CopyAndDeleteServerMetadata([NotNull] IInternalItem oldItem,
            [NotNull] IInternalFolder newParentFolder, [NotNull] string newName, RevisionUpdateOption revisionUpdateOption,
            FileSpace fileSpace, ItemServerEventProperties eventProperties)
        {
            RevisionedUpdate(() =>
            {
                var newItem = CloneItemVersionRecursively(oldItem, ItemVersionType.Server, newParentFolder, newName, true, false);

                oldItem.MarkVersionAsNonexistent(ItemVersionType.Server);
                oldItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
                newItem.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }, fileSpace, eventProperties, revisionUpdateOption);
        }

        private void CommitServerMove([NotNull] IInternalItem oldItemWithPendingMove,
            [NotNull] IInternalItem newItemWithPendingMove, long revision, RevisionUpdateOption revisionUpdateOption,
            FileSpace fileSpace, ItemServerEventProperties eventProperties)
        {
            Logger.Debug("Committing server move from '{0}' to '{1}'. Item type: {2}",
                oldItemWithPendingMove.PathMapping, newItemWithPendingMove.PathMapping,
                newItemWithPendingMove.GetType().Name);

            RevisionedUpdate(
                () =>
                {
                    // Unlike the local commit, no merge with an item already holding the key is
                    // attempted; the old server metadata is always applied to the target.
                    ApplyMetadata(ItemVersionType.Server, oldItemWithPendingMove, newItemWithPendingMove);
                    var linkedFolder = oldItemWithPendingMove as IInternalLinkedFolder;
                    if (linkedFolder != null)
                    {
                        // For a linked folder, the passed revision and option are ignored: its own
                        // ServerRevision is used with PreserveRevision. Value throws if that
                        // revision is null.
                        MarkServerVersionAsNonexistent(oldItemWithPendingMove.GetServerKey(),
                            linkedFolder.ServerRevision.Value,
                            RevisionUpdateOption.PreserveRevision, null, true);
                    }
                    else
                    {
                        MarkServerVersionAsNonexistent(oldItemWithPendingMove.GetServerKey(), revision,
                            revisionUpdateOption, null, true);
                    }

                    oldItemWithPendingMove.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveTo = null);
                    newItemWithPendingMove.GetItemWithDescendants(TraversalDirection.Down).ForEach(x => x.PendingMoveFrom = null);

                    oldItemWithPendingMove.MarkItemAndDescendantsAndAncestorsForRecalculation();
                    newItemWithPendingMove.MarkItemAndDescendantsAndAncestorsForRecalculation();

                }, fileSpace, eventProperties, revisionUpdateOption);
        }

        /// <summary>
        /// Copies one version type plus sync history from one item to a distinct item, then
        /// recurses into folder children. Both must be non-null, with different IDs and mappings.
        /// </summary>
        private void ApplyMetadata(ItemVersionType versionType, [NotNull] IInternalItem fromItem,
            [NotNull] IInternalItem toItem)
        {
            Guard.NotNull(fromItem, "fromItem");
            Guard.NotNull(toItem, "toItem");
            Guard.Assert(toItem.ID != fromItem.ID, "toItem.ID != fromItem.ID");
            Guard.Assert(toItem.PathMapping != fromItem.PathMapping, "toItem.PathMapping != fromItem.PathMapping");

            CopyItemVersion(versionType, fromItem, toItem);
            CopySyncHistory(fromItem, toItem);

            var fromItemTyped = fromItem as IInternalFolder;
            if (fromItemTyped != null)
            {
                // A folder source requires a folder target; this cast throws otherwise.
                var toItemTyped = (IInternalFolder)toItem;
                this.ApplyFolderChildrenMetadata(versionType, fromItemTyped, toItemTyped);
            }
        }
    }
}
