/*
 * Applies moves reported by the local file system or by the server to the item map. A move is held
 * as a pair of items that point at each other: the source through PendingMoveTo and the target
 * through PendingMoveFrom. Each move method first checks whether such a pair already exists;
 * depending on which sides are missing, it leaves the pair alone or commits it. Otherwise it
 * starts a new pending move, or it breaks pending moves and copy-deletes metadata when any
 * fallback check holds. The fallback checks must run before new pairs are created, and a folder
 * that is not itself in a pair has pending moves below it broken first.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NLog;
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Permissions;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Application.Entities;
    using Sync.Desktop.Core.Items.Events;
    using Sync.Desktop.Core.Items.Extensions;
    using Sync.Desktop.Core.Items.Impl.Entities;

    internal sealed partial class ItemUpdater
    {
        #region MoveServerItem

        /// <summary>
        /// Records a local move from oldPath to newPath. It throws when the paths are equal, when
        /// nothing is mapped at oldPath, when no item there exists locally, or when newPath's
        /// parent is not mapped. With PreserveRevision it returns before reading the map.
        /// </summary>
        public void MoveLocalItem(LocalPath oldPath, LocalPath newPath, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            if (oldPath == newPath)
            {
                throw new InvalidOperationException("Cannot move item to itself: " + oldPath);
            }

            if (revisionUpdateOption == RevisionUpdateOption.PreserveRevision)
            {
                return;
            }

            // One path can hold several items, for example a source with only a server version and
            // a target with only a local version, so each path is read as a list and filtered
            // below.
            List<IInternalItem> oldItems = this.map.FindItems(oldPath).ToList();
            List<IInternalItem> newItems = this.map.FindItems(newPath).ToList();

            if (!oldItems.Any())
            {
                throw new ItemNotFoundException(oldPath);
            }

            // SingleOrDefault throws InvalidOperationException if more than one item at a path
            // carries a pending move in that direction, so at most one such item per path is
            // expected.
            IInternalItem oldItemWithPendingMove = oldItems.SingleOrDefault(i => i.PendingMoveTo != null);
            IInternalItem newItemWithPendingMove = newItems.SingleOrDefault(i => i.PendingMoveFrom != null);

            // Case is already created
            if (IsPendingServerMove(oldItemWithPendingMove, newItemWithPendingMove))
            {
                // The pair found here has a source with no local version and a target with no
                // server version. This local event leaves it unchanged.
                return;
            }

            // Case is already handled
            if (IsPendingLocalMove(oldItemWithPendingMove, newItemWithPendingMove))
            {
                // The pair has a source with no server version and a target with no local version.
                // CommitLocalMove completes it, passing the caller's revision data on.
                this.CommitLocalMove(oldItemWithPendingMove, newItemWithPendingMove, originalRevision, revisionUpdateOption);
                return;
            }

            // Only an item whose local version exists can be the source. If two items qualify,
            // SingleOrDefault throws.
            IInternalItem oldItemToBeMoved = oldItems.SingleOrDefault(i => i.LocalVersion.State == ItemVersionState.Exists);
            if (oldItemToBeMoved == null)
            {
                throw new ItemNotFoundException("Item not found or does not exist locally", oldPath);
            }

            // The explicit cast passes a null lookup through, which the check below reports. A
            // non-folder item at the parent path makes the cast throw InvalidCastException.
            IInternalFolder newParentFolder = (IInternalFolder)this.map.FindMappedItem(newPath.Parent);
            if (newParentFolder == null)
            {
                throw new ItemNotFoundException("Move target folder not found", newPath.Parent);
            }

            // A folder that is not itself part of a pair has pending moves in its subtree broken
            // first, so no descendant is still paired when the folder is moved or copy-deleted.
            if (oldItemToBeMoved is IInternalFolder && oldItemToBeMoved.PendingMoveFrom == null && oldItemToBeMoved.PendingMoveTo == null)
            {
                this.BreakPendingMovesForDescendants((IInternalFolder)oldItemToBeMoved);
            }

            // All location checks have to be made before pending moves are created
            if (ShouldLocalMoveFallbackToCopyAndDelete(newParentFolder, newPath.Name, oldItemToBeMoved, newItems))
            {
                // Every item at both paths has its pairing broken where possible. This can change
                // which item's local version exists, so the source is looked up again afterwards.
                foreach (IInternalItem oldItem in oldItems)
                {
                    this.BreakPendingMovesWhenPossible(oldItem);
                }

                foreach (IInternalItem newItem in newItems)
                {
                    this.BreakPendingMovesWhenPossible(newItem);
                }

                // Recalculate oldItemToBeMoved (broken pending move might change it)
                oldItemToBeMoved = oldItems.SingleOrDefault(i => i.LocalVersion.State == ItemVersionState.Exists);
                if (oldItemToBeMoved == null)
                {
                    throw new ItemNotFoundException("Source item not found or does not exist locally", oldPath);
                }

                // This branch runs when any fallback check holds, for example a move across file
                // spaces or from a read-only source. The item is copied under the new parent and
                // the old metadata is deleted instead of being paired.
                this.CopyAndDeleteLocalMetadata(oldItemToBeMoved, newParentFolder, newPath.Name, originalRevision, revisionUpdateOption);
            }
            else
            {
                // StartLocalMove returns the target of the new pair. If that target is ignored or
                // does not match policy, the pair is broken at once through its PendingMoveFrom.
                IInternalItem newItemWithThePendingMove = this.StartLocalMove(oldItemToBeMoved, newParentFolder, newPath.Name, originalRevision, revisionUpdateOption);
                if (ShouldBreakPendingMove(newItemWithThePendingMove))
                {
                    this.BreakPendingMove(newItemWithThePendingMove.PendingMoveFrom, newItemWithThePendingMove);
                }
            }
        }

        /// <summary>
        /// Server-side counterpart of MoveLocalItem, with both paths resolved inside fileSpacePath.
        /// A source that does not exist on the server does not throw; instead the file space is
        /// scheduled for reindexing. A target parent outside the mapping is treated as a deletion,
        /// and a linked folder reached by its own path is handled as a rename of the link target.
        /// </summary>
        public void MoveServerItem(ServerPath oldPath, ServerPath newPath, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            if (oldPath == newPath)
            {
                throw new InvalidOperationException("Cannot move item to itself: " + oldPath);
            }

            if (revisionUpdateOption == RevisionUpdateOption.PreserveRevision)
            {
                return;
            }

            List<IInternalItem> oldItems = this.map.FindItems<IInternalItem>(oldPath, fileSpacePath).ToList();
            List<IInternalItem> newItems = this.map.FindItems<IInternalItem>(newPath, fileSpacePath).ToList();

            // Linked folders are looked up by link path only when neither path matched an item. If
            // one list was non-empty, the other is kept even when it is empty.
            if (!oldItems.Any() && !newItems.Any())
            {
                // Maybe folder is link.
                oldItems = this.map.FindLinkedFoldersByLinkPath(oldPath).Cast<IInternalItem>().ToList();
                newItems = this.map.FindLinkedFoldersByLinkPath(newPath).Cast<IInternalItem>().ToList();
            }

            IInternalItem oldItemWithPendingMove = oldItems.SingleOrDefault(i => i.PendingMoveTo != null);
            IInternalItem newItemWithPendingMove = newItems.SingleOrDefault(i => i.PendingMoveFrom != null);
            // Only the revision is carried in this metadata; the other server properties are
            // passed as null.
            var serverMetadata = new ItemServerEventProperties(null, null, revision, null, null);
            // The file space is resolved before any branch, because the commit, reindex, rename,
            // copy-delete and start paths all use it.
            FileSpace fileSpace = this.GetFileSpace(fileSpacePath);

            // Case is already created
            if (IsPendingLocalMove(oldItemWithPendingMove, newItemWithPendingMove))
            {
                // The roles are mirrored from MoveLocalItem. A pair with a source lacking a server
                // version and a target lacking a local version is left alone here, and the
                // opposite pair is committed.
                return;
            }

            // Case is already handled
            if (IsPendingServerMove(oldItemWithPendingMove, newItemWithPendingMove))
            {
                this.CommitServerMove(oldItemWithPendingMove, newItemWithPendingMove, revision, revisionUpdateOption, fileSpace, serverMetadata);
                return;
            }

            // The source must have an existing server version. If two items qualify,
            // SingleOrDefault throws.
            IInternalItem oldItemToBeMoved = oldItems.SingleOrDefault(i => i.ServerVersion.State == ItemVersionState.Exists);
            if (oldItemToBeMoved == null)
            {
                Logger.Debug(
                    "Old item '{0}' not found in filespace '{1}'. This can happen when owner moves items into share. Filespace will be reindexed.",
                    oldPath,
                    fileSpacePath);

                // Instead of throwing, the file space's server revision is cleared and its item,
                // descendants and ancestors are marked for recalculation, as the log message's
                // reindex note describes.
                fileSpace.ClearServerRevision();
                fileSpace.MarkItemAndDescendantsAndAncestorsForRecalculation();
                return;
            }

            // A null result means the target parent lies outside this mapping. It is checked only
            // after the linked-folder case, which does not use it.
            IInternalFolder newParentFolder = this.map.FindMappedItem<IInternalFolder>(newPath.Parent, fileSpacePath);

            // Case is move on linked folder (move of target, not of link)
            if (oldItemToBeMoved is ILinkedFolder && oldItemToBeMoved.ServerPath == oldPath)
            {
                this.RenameLinkTarget(oldItemToBeMoved, newPath, revisionUpdateOption, fileSpace, serverMetadata);
                return;
            }

            if (newParentFolder == null)
            {
                // Item moved outside of this mapping. Mark old item as non-existent.
                Logger.Debug(
                    "Item '{0}' moved out of filespace '{1}'. Treating this as deletion.", oldItemToBeMoved.PathMapping, fileSpacePath);
                // The old item's server version is marked nonexistent through its server key at
                // the event's revision, and nothing is created at newPath.
                this.MarkServerVersionAsNonexistent(oldItemToBeMoved.GetServerKey(), revision, revisionUpdateOption);
                return;
            }

            if (oldItemToBeMoved is IInternalFolder && oldItemToBeMoved.PendingMoveFrom == null && oldItemToBeMoved.PendingMoveTo == null)
            {
                this.BreakPendingMovesForDescendants((IInternalFolder)oldItemToBeMoved);
            }

            // All location checks have to be made before pending moves are created
            if (ShouldServerMoveFallbackToCopyAndDelete(oldPath, newPath, newParentFolder, oldItemToBeMoved, newItems))
            {
                foreach (IInternalItem oldItem in oldItems)
                {
                    this.BreakPendingMovesWhenPossible(oldItem);
                }

                foreach (IInternalItem newItem in newItems)
                {
                    this.BreakPendingMovesWhenPossible(newItem);
                }

                // Recalculate oldItemToBeMoved (broken pending move might change it)
                oldItemToBeMoved = oldItems.SingleOrDefault(i => i.ServerVersion.State == ItemVersionState.Exists);
                if (oldItemToBeMoved == null)
                {
                    throw new ItemNotFoundException("Source item not found or does not exist locally", oldPath);
                }

                // The same fileSpace and serverMetadata built above are passed here and to
                // StartServerMove, so both branches use the event's revision.
                this.CopyAndDeleteServerMetadata(
                    oldItemToBeMoved, newParentFolder, newPath.Name, revisionUpdateOption, fileSpace, serverMetadata);
            }
            else
            {
                // Same follow-up as the local path: a new target that is ignored or outside policy
                // has its pair broken straight away.
                IInternalItem newItemWithThePendingMove = this.StartServerMove(oldItemToBeMoved, newPath, newParentFolder, revisionUpdateOption, fileSpace, serverMetadata);
                if (ShouldBreakPendingMove(newItemWithThePendingMove))
                {
                    this.BreakPendingMove(newItemWithThePendingMove.PendingMoveFrom, newItemWithThePendingMove);
                }
            }
        }

        /// <summary>
        /// Handles a changed link target. When the stored target path differs, the target is moved
        /// through MoveServerItem with the folder's own file space and stored server revision. The
        /// parent's file space revision is then set, and the mapped linked folder is marked for
        /// full recalculation. Single throws unless exactly one linked folder has linkPath.
        /// </summary>
        public void UpdateLinkedFolder(ServerPath linkPath, ServerPath targetPath, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            IInternalLinkedFolder linkedFolder = this.map.FindLinkedFoldersByLinkPath(linkPath).Cast<IInternalLinkedFolder>().Single();

            if (linkedFolder.ServerPath != targetPath)
            {
                Logger.Debug("Link target updated");
                this.MoveServerItem(linkedFolder.ServerPath, targetPath, linkedFolder.ServerFileSpacePath, linkedFolder.ServerRevision.Value, revisionUpdateOption);
                // The parent's file space gets the link event's revision, while the move above
                // used the folder's stored server revision. The linked folder is looked up again
                // afterwards, filtered to the one whose server version is mapped.
                this.SetServerFileSpaceRevision(linkedFolder.ParentFolder.ServerFileSpacePath, revision);

                // get mapped version
                var linkedFolderToBeMarkedForRecalculation = this.map.FindLinkedFoldersByLinkPath(linkPath).Cast<IInternalLinkedFolder>().Single(f => f.ServerVersion.IsMapped);

                // recalculate target shared folder
                linkedFolderToBeMarkedForRecalculation.ClearServerRevision();
                linkedFolderToBeMarkedForRecalculation.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }
            else
            {
                // When the paths are equal, no move, revision update or recalculation happens.
                Logger.Debug("Link target path is already up-to date: '{0}'", targetPath);
            }
        }

        #endregion

        /// <summary>
        /// Runs the subtree break inside UpdateLocalVersion with the given key and revision data. A
        /// key that no longer maps to an item makes the callback do nothing. A null key is rejected
        /// by the guard.
        /// </summary>
        public void BreakPendingMovesInSubTree(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision)
        {
            Guard.NotNull(itemKey, "itemKey");

            this.UpdateLocalVersion(
                () =>
                {
                    IInternalItem item = this.map.FindMappedItem(itemKey);
                    if (item != null)
                    {
                        this.BreakPendingMovesInSubTree(item);
                    }
                },
                itemKey,
                originalRevision,
                revisionUpdateOption);
        }

        /// <summary>
        /// Covers the item itself and everything below it. The traversal is materialized first, so
        /// the full list is built before any pairing changes.
        /// </summary>
        public void BreakPendingMovesInSubTree(IInternalItem item)
        {
            foreach (IInternalItem descendant in item.GetItemWithDescendants(TraversalDirection.Down).Materialize())
            {
                this.BreakPendingMovesWhenPossible(descendant);
            }
        }

        /// <summary>
        /// Unlike BreakPendingMovesInSubTree, this leaves the folder's own pairing untouched. The
        /// move methods call it only for folders that have no pairing of their own.
        /// </summary>
        public void BreakPendingMovesForDescendants(IInternalFolder folder)
        {
            foreach (IInternalItem item in folder.GetDescendants(TraversalDirection.Down).Materialize())
            {
                this.BreakPendingMovesWhenPossible(item);
            }
        }

        /// <summary>
        /// A new helper instance is created for each call and applied to rootItem; no state is kept
        /// between calls.
        /// </summary>
        public void ApplyUnsupportedMoveConfigurationFix(IInternalItem rootItem)
        {
            UnsupportedMoveConfigurationFix unsupportedMoveConfigurationFix = new UnsupportedMoveConfigurationFix();

            unsupportedMoveConfigurationFix.Apply(rootItem);
        }

        #region [      Breaking moves when conflict occurs     ]

        /// <summary>
        /// True only when both items are non-null, point at each other by reference, the source has
        /// no server version and the target has no local version. Any null argument gives false.
        /// </summary>
        private static bool IsPendingLocalMove(IInternalItem oldItemWithPendingMove, IInternalItem newItemWithPendingMove)
        {
            return
                oldItemWithPendingMove != null &&
                newItemWithPendingMove != null &&
                ReferenceEquals(oldItemWithPendingMove.PendingMoveTo, newItemWithPendingMove) && ReferenceEquals(newItemWithPendingMove.PendingMoveFrom, oldItemWithPendingMove) &&
                oldItemWithPendingMove.ServerVersionState == ItemVersionState.NotMapped &&
                newItemWithPendingMove.LocalVersionState == ItemVersionState.NotMapped;
        }

        /// <summary>
        /// Same mutual-reference test as IsPendingLocalMove with the sides swapped: the source has
        /// no local version and the target has no server version.
        /// </summary>
        private static bool IsPendingServerMove(IInternalItem oldItemWithPendingMove, IInternalItem newItemWithPendingMove)
        {
            return
                oldItemWithPendingMove != null &&
                newItemWithPendingMove != null &&
                ReferenceEquals(oldItemWithPendingMove.PendingMoveTo, newItemWithPendingMove) && ReferenceEquals(newItemWithPendingMove.PendingMoveFrom, oldItemWithPendingMove) &&
                oldItemWithPendingMove.LocalVersionState == ItemVersionState.NotMapped &&
                newItemWithPendingMove.ServerVersionState == ItemVersionState.NotMapped;
        }

        /// <summary>
        /// Applied to the target of a freshly started pair. It returns true, and logs, when that
        /// item is ignored or does not match policy.
        /// </summary>
        private static bool ShouldBreakPendingMove(IInternalItem item)
        {
            if (item.IsIgnored || !item.DoesMatchPolicy)
            {
                Logger.Debug("Item '{0}' is ignored and move will be canceled.", item.PathMapping);
                return true;
            }

            return false;
        }

        // Folders and files can be in inconsistent state at this point.
         private static bool ShouldLocalMoveFallbackToCopyAndDelete(
             IInternalFolder newParentFolder,
             string newName,
             IInternalItem oldItem,
             List<IInternalItem> newItems)
         {
             // Every check runs even after one has matched, so each reason is logged, and the
             // result is true if any check matched. For example, a read-only source renamed within
             // its own folder still falls back.
             LocalPath oldPath = oldItem.LocalPath;
             LocalPath newPath = newParentFolder.LocalPath.Append(newName);

             bool copyAndDelete = false;

             // Both conditions must hold, so a rename within the same parent folder never counts
             // as cross-user here.
             if (newPath.Parent != oldItem.LocalPath.Parent && newParentFolder.ServerFileSpacePath != oldItem.ServerFileSpacePath)
             {
                 Logger.Debug("Cross-user local move detected. Falling back to copy & delete. OldPath: '{0}', NewPath: '{1}'.", oldItem.LocalPath, newPath);
                 copyAndDelete = true;
             }

             // Any item already at the target with a mapped server version forces the moved item
             // to be merged through copy-delete.
             if (newItems.FirstOrDefault(i => i.ServerVersion.State != ItemVersionState.NotMapped) != null)
             {
                 Logger.Debug(
                     "Item at server path '{0}' is already mapped. It will be merged with moved item.", newPath);
                 copyAndDelete = true;
             }

             if (oldItem.PermissionLevel == PermissionLevel.ReadOnly)
             {
                 Logger.Debug("User have view permissions on old item '{0}'. It cannot be moved.", oldPath);
                 copyAndDelete = true;
             }

             if (newParentFolder.PermissionLevel == PermissionLevel.ReadOnly)
             {
                 Logger.Debug(
                     "User have view permissions on target location '{0}'. Item '{1}' cannot be moved.", newParentFolder.ServerPath, oldPath);
                 copyAndDelete = true;
             }

             if (!oldItem.IsSyncEnabled)
             {
                 Logger.Debug(
                     "Item '{0}' is excluded by selective sync. It cannot be moved.", oldPath);
                 copyAndDelete = true;
             }
             else if (!newParentFolder.IsSyncEnabled)
             {
                 Logger.Debug(
                     "Target location '{0}' is excluded by selective sync. Item '{1}' cannot be moved.", newParentFolder.ServerPath, oldPath);
                 copyAndDelete = true;
             }

             // An item with no existing server version may still move normally if it is already
             // part of a pending pair.
             if (oldItem.ServerVersion.State != ItemVersionState.Exists && oldItem.PendingMoveFrom == null && oldItem.PendingMoveTo == null)
             {
                 Logger.Debug(
                     "Item '{0}' is not present on server, so it cannot be moved.", oldPath);
                 copyAndDelete = true;
             }

             // A pending move on any source ancestor, or on the target folder or its ancestors,
             // forces copy-delete. Only the first matching branch is logged.
             if (oldItem.GetAncestors(TraversalDirection.Up).Any(a => a.PendingMoveFrom != null || a.PendingMoveTo != null))
             {
                 Logger.Debug(
                     "One of the source ancestors has a pending move. Item '{0}' will be copy-deleted.", oldPath);
                 copyAndDelete = true;
             }
             else if (newParentFolder.GetItemWithAncestors(TraversalDirection.Up).Any(a => a.PendingMoveFrom != null || a.PendingMoveTo != null))
             {
                 Logger.Debug(
                     "One of the target ancestors has a pending move. Item '{0}' will be copy-deleted.", oldPath);
                 copyAndDelete = true;
             }

             // The else branch tests the target folder's ignore and policy state but the source's
             // unsupported-path flag, so only one of the two messages is logged.
             if (oldItem.IsIgnored || oldItem.HasUnsupportedServerPath || !oldItem.DoesMatchPolicy)
             {
                 Logger.Debug(
                     "Item '{0}' is ignored and will not be moved.", oldPath);
                 copyAndDelete = true;
             }
             else if (newParentFolder.IsIgnored || oldItem.HasUnsupportedServerPath || !newParentFolder.DoesMatchPolicy)
             {
                 Logger.Debug(
                     "Item '{0}' was moved to ignored location '{1}'. It will be deleted.", oldPath, newParentFolder.LocalPath);
                 copyAndDelete = true;
             }

             return copyAndDelete;
         }

         // Folders and files can be in inconsistent state at this point.
         private static bool ShouldServerMoveFallbackToCopyAndDelete(
             ServerPath oldPath,
             ServerPath newPath,
             IInternalFolder newParentFolder,
             IInternalItem oldItem,
             List<IInternalItem> newItems)
         {
             // Mappings are compared by the local path of their containing mapping folder. A
             // missing mapping on either side, or two different mapping paths, counts as a
             // cross-mapping move.
             IInternalFolder newMapping = newParentFolder.ContainingMappingFolder;
             IInternalFolder oldMapping = oldItem.ContainingMappingFolder;

             bool copyAndDelete = false;

             if (newMapping == null || oldMapping == null)
             {
                 Logger.Debug("Source or target does not have local mapping. Falling back to copy & delete. OldPath: '{0}', NewPath: '{1}'. OldMapping:'{2}'. NewMapping: '{3}'", oldPath, newPath, oldMapping, newMapping);
                 copyAndDelete = true;
             }
             else if (newMapping.LocalPath != oldMapping.LocalPath)
             {
                 Logger.Debug("Cross-mapping move detected. Falling back to copy & delete. OldPath: '{0}', NewPath: '{1}'.", oldPath, newPath);
                 copyAndDelete = true;
             }

             // Mirror of the local check: any target item with a mapped local version forces a
             // merge.
             if (newItems.FirstOrDefault(i => i.LocalVersion.State != ItemVersionState.NotMapped) != null)
             {
                 Logger.Debug(
                     "Item at local path '{0}' is already mapped. It will be merged with moved item.", newPath);
                 copyAndDelete = true;
             }

             if (!oldItem.IsSyncEnabled)
             {
                 Logger.Debug(
                     "Item '{0}' is excluded by selective sync. It cannot be moved.", oldPath);
                 copyAndDelete = true;
             }
             else if (!newParentFolder.IsSyncEnabled)
             {
                 Logger.Debug(
                     "Target location '{0}' is excluded by selective sync. Item '{1}' cannot be moved.", newParentFolder.ServerPath, oldPath);
                 copyAndDelete = true;
             }

             // For example, a move into a folder whose server version is not mapped falls back
             // even when the source itself is mapped.
             if (!oldItem.ServerVersion.IsMapped)
             {
                 Logger.Debug(
                     "Item '{0}' is not mapped. It cannot be moved.", oldPath);
                 copyAndDelete = true;
             }
             else if (!newParentFolder.ServerVersion.IsMapped)
             {
                 Logger.Debug(
                     "Target location '{0}' is not mapped. Item '{1}' cannot be moved.", newParentFolder.ServerPath, oldPath);
                 copyAndDelete = true;
             }

             // A source that is not present locally may still move normally if it is already part
             // of a pending pair.
             if (oldItem.LocalVersion.State != ItemVersionState.Exists && oldItem.PendingMoveFrom == null && oldItem.PendingMoveTo == null)
             {
                 Logger.Debug(
                     "Item '{0}' is not locally present, so it cannot be moved.", oldPath);
                 copyAndDelete = true;
             }

             // Same ancestor rule as the local check: a pairing above the source, or on or above
             // the target folder, forces copy-delete.
             if (oldItem.GetAncestors(TraversalDirection.Up).Any(a => a.PendingMoveFrom != null || a.PendingMoveTo != null))
             {
                 Logger.Debug(
                     "One of the source ancestors has a pending move. Item '{0}' will be copy-deleted.", oldPath);
                 copyAndDelete = true;
             }
             else if (newParentFolder.GetItemWithAncestors(TraversalDirection.Up).Any(a => a.PendingMoveFrom != null || a.PendingMoveTo != null))
             {
                 Logger.Debug(
                     "One of the target ancestors has a pending move. Item '{0}' will be copy-deleted.", oldPath);
                 copyAndDelete = true;
             }

             if (oldItem.IsIgnored || oldItem.HasUnsupportedServerPath || !oldItem.DoesMatchPolicy)
             {
                 Logger.Debug(
                     "Item '{0}' is ignored and will not be moved.", oldPath);
                 copyAndDelete = true;
             }
             else if (newParentFolder.IsIgnored || oldItem.HasUnsupportedServerPath || !newParentFolder.DoesMatchPolicy)
             {
                 Logger.Debug(
                     "Item '{0}' was moved to ignored location '{1}'. It will be deleted.", oldPath, newParentFolder.ServerPath);
                 copyAndDelete = true;
             }

             return copyAndDelete;
         }

        /// <summary>
        /// Throws FolderAlreadyExists when the two server paths overlap, that is, when either one
        /// equals the other or lies inside it, as determined by IsDescendantOrEqual and
        /// IsDescendant.
        /// </summary>
        private static void ThrowIfConflictFound(Mapping exisitngMapping, ServerPath serverPath)
        {
            if (exisitngMapping.ServerPath.IsDescendantOrEqual(serverPath) || serverPath.IsDescendant(exisitngMapping.ServerPath))
            {
                throw new CouldNotCreateMappingException(CouldNotCreateMappingReason.FolderAlreadyExists, null, serverPath.ToString());
            }
        }

        #endregion
    }
}
