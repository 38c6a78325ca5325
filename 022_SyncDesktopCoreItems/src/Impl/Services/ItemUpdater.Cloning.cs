using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Collections;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Personalization;
using System;
using System.Linq;
#if !NET20
using System.Transactions;
#endif
using Guard = Sync.Common.Contracts.Guard;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    internal sealed partial class ItemUpdater
    {
        #region Methods
        private void ApplyFolderChildrenMetadata(ItemVersionType versionType, IInternalFolder fromFolder, IInternalFolder toFolder)
        {
            var comparer = new KeyEqualityComparer<IInternalItem, object>(i => new { i.LocalPath.Name, Type = i.GetFileSystemEntryType() });

            var joinedChildren = fromFolder.Children.Join(
                    toFolder.Children,
                    f => f,
                    f => f,
                    (fi, ti) => new { FromItem = fi, ToItem = ti }, comparer);

            var removedChildren = fromFolder.Children
                    .Where(c => c.InternalGetVersion(versionType).State == ItemVersionState.Exists)
                    .Except(toFolder.Children, comparer);

            var addedChildren = toFolder.Children.Except(fromFolder.Children, comparer);

            foreach (var childInfo in joinedChildren.ToList())
            {
                ApplyMetadata(versionType, childInfo.FromItem, childInfo.ToItem);
            }

            foreach (var item in removedChildren.ToList())
            {
                IInternalItem newItem = CloneItemVersionWithoutSyncHistory(item, versionType, toFolder, item.LocalPath.Name, true);
                ApplyMetadata(versionType, item, newItem);
            }

            foreach (var item in addedChildren.ToList())
            {
                foreach (var itemWithDescendants in item.GetItemWithDescendants(TraversalDirection.Down).ToList())
                {
                    itemWithDescendants.MarkVersionAsNonexistent(versionType);
                }
            }
        }

        private IInternalItem CreatePendingLocalMove(IInternalItem oldItem, IInternalFolder newParentFolder, string newName)
        {
            IInternalItem newItem = CloneItemVersionWithSyncHistory(oldItem, ItemVersionType.Local, newParentFolder, newName, true);

            if (newItem.PendingMoveFrom != null && newItem.PendingMoveFrom.ID != oldItem.ID)
            {
                IInternalItem currentMoveFrom = newItem.PendingMoveFrom;
                Logger.Debug("Move to the same local place detected from '{0}' to '{1}'", currentMoveFrom.PathMapping.LocalPath, newItem.PathMapping.LocalPath);

                // exceptional case - item was moved to the same path that it currently moves from so the move doesn't have to be
                // performed at all and the move-from source is deleted so it won't be mistaken for a new local item.

                currentMoveFrom.PendingMoveTo = null;
                currentMoveFrom.MarkVersionAsNonexistent(ItemVersionType.Local);
            }

            if (oldItem.PendingMoveTo != null && oldItem.PendingMoveTo.ID != newItem.ID)
            {
                IInternalItem currentMoveTo = oldItem.PendingMoveTo;
                Logger.Debug<LocalPath, LocalPath, LocalPath>("Parallel move detected. Path: '{0}', CurrentMoveTarget: '{1}', NewRequestedMoveTo: '{2}'. Move will be performed from '{2}' to '{1}'", oldItem.PathMapping.LocalPath, currentMoveTo.PathMapping.LocalPath, newItem.PathMapping.LocalPath);

                oldItem.PendingMoveTo = null;

                newItem.PendingMoveTo = currentMoveTo;
                currentMoveTo.PendingMoveFrom = newItem;

                currentMoveTo.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }
            else if (oldItem.PendingMoveFrom != null)
            {
                IInternalItem initialMoveFrom = oldItem.PendingMoveFrom;
                Logger.Debug("Combining move from '{0}' to '{1}'", initialMoveFrom.PathMapping.LocalPath, newItem.PathMapping.LocalPath);

                oldItem.PendingMoveFrom = null;

                initialMoveFrom.PendingMoveTo = newItem;
                newItem.PendingMoveFrom = initialMoveFrom;

                initialMoveFrom.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }
            else
            {
                newItem.PendingMoveFrom = oldItem;
                oldItem.PendingMoveTo = newItem;
            }

            // only Local representation is now mapped; Server item version will be filled by ApplyChanges(),
            // but the path mapping has to be broken to avoid incorrect outbound moves of old path mapping
            oldItem.MarkVersionAsNotMapped(ItemVersionType.Local);
            newItem.MarkVersionAsNotMapped(ItemVersionType.Server);

            return newItem;
        }

        private IInternalItem CreatePendingServerMove(IInternalItem oldItem, IInternalFolder newParentFolder, string newName)
        {
            IInternalItem newItem = CloneItemVersionWithSyncHistory(oldItem, ItemVersionType.Server, newParentFolder, newName, true);

            if (oldItem.PendingMoveTo != null && oldItem.PendingMoveTo.ID != newItem.ID)
            {
                IInternalItem currentMoveTo = oldItem.PendingMoveTo;
                Logger.Debug("Parallel move detected. Path: '{0}', CurrentMoveTarget: '{1}', NewRequestedMoveTo: '{2}'. Move will be performed from '{2}' to '{1}'", oldItem.PathMapping.ServerPath, currentMoveTo.PathMapping.ServerPath, newItem.PathMapping.ServerPath);

                oldItem.PendingMoveTo = null;

                newItem.PendingMoveTo = currentMoveTo;
                currentMoveTo.PendingMoveFrom = newItem;

                currentMoveTo.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }
            else if (oldItem.PendingMoveFrom != null)
            {
                IInternalItem initialMoveFrom = oldItem.PendingMoveFrom;
                Logger.Debug<ServerPath, ServerPath>("Combining move from '{0}' to '{1}'", initialMoveFrom.PathMapping.ServerPath, newItem.PathMapping.ServerPath);

                oldItem.PendingMoveFrom = null;

                initialMoveFrom.PendingMoveTo = newItem;
                newItem.PendingMoveFrom = initialMoveFrom;

                initialMoveFrom.MarkItemAndDescendantsAndAncestorsForRecalculation();
            }
            else
            {
                Guard.Assert(newItem.PendingMoveFrom == null, "newItem.PendingMoveFrom == null");

                oldItem.PendingMoveTo = newItem;
                newItem.PendingMoveFrom = oldItem;
            }

            // only Server representation is now mapped; Local item version will be filled by ApplyChanges(),
            // but the path mapping has to be broken to avoid incorrect outbound moves of old path mapping
            oldItem.MarkVersionAsNotMapped(ItemVersionType.Server);
            newItem.MarkVersionAsNotMapped(ItemVersionType.Local);

            return newItem;
        }

        private IInternalItem CloneItemVersionRecursively(
            IInternalItem oldItem,
            ItemVersionType versionType,
            IInternalFolder newParentFolder,
            string newName,
            bool isCopyLinkedFolderAllowed,
            bool preserveSyncHistory)
        {
            IInternalItem newItem = this.CloneItemVersion(oldItem, versionType, newParentFolder, newName, isCopyLinkedFolderAllowed, preserveSyncHistory);

            var folder = oldItem as IInternalFolder;
            if (folder != null)
            {
                var newFolder = (IInternalFolder) newItem;

                foreach (IInternalItem child in folder.Children.Where(item => item.InternalGetVersion(versionType).State == ItemVersionState.Exists))
                {
                    string shortName = child.LocalPath?.Name ?? child.ServerPath.Name;
                    this.CloneItemVersionRecursively(child, versionType, newFolder, shortName, isCopyLinkedFolderAllowed, preserveSyncHistory);
                }
            }

            return newItem;
        }

        private IInternalItem CloneItemVersionWithoutSyncHistory(IInternalItem oldItem, ItemVersionType versionType, IInternalFolder newParentFolder, string newName, bool isCopyLinkedFolderAllowed)
        {
            return this.CloneItemVersion(oldItem, versionType, newParentFolder, newName, isCopyLinkedFolderAllowed, false);
        }

        private IInternalItem CloneItemVersionWithSyncHistory(IInternalItem oldItem, ItemVersionType versionType, IInternalFolder newParentFolder, string newName, bool isCopyLinkedFolderAllowed)
        {
            return this.CloneItemVersion(oldItem, versionType, newParentFolder, newName, isCopyLinkedFolderAllowed, true);
        }

        // 'private' - usage of isCopyLinkedFolderAllowed and preserveSyncHistory parameters reduces readability
        private IInternalItem CloneItemVersion(IInternalItem oldItem, ItemVersionType versionType, IInternalFolder newParentFolder, string newName, bool isCopyLinkedFolderAllowed, bool preserveSyncHistory)
        {
            IInternalItem newItem;

            var oldParentFolder = oldItem.ParentFolder;
            Guard.Assert(oldParentFolder != null, "oldItem.ParentFolder != null");

            if (versionType == ItemVersionType.Local)
            {
                Guard.Assert(oldParentFolder.LocalPath != newParentFolder.LocalPath || oldItem.LocalPath.Name != newName, "oldItem.ParentFolder.LocalPath != newParentFolder.LocalPath || oldItem.LocalPath.Name != newName");
            }
            else
            {
                Guard.Assert(oldParentFolder.EffectiveServerPath != newParentFolder.EffectiveServerPath || oldItem.EffectiveServerPath.Name != newName, "oldItem.ParentFolder.EffectiveServerPath != newParentFolder.EffectiveServerPath || oldItem.EffectiveServerPath.Name != newName");
            }

            if (oldItem.InternalGetVersion(versionType).State != ItemVersionState.Exists)
            {
                throw new ItemNotFoundException($"Cannot clone {versionType} version that does not exist.", oldItem.LocalPath);
            }

            FileSystemEntryType entryType = oldItem.GetFileSystemEntryType();

            if (oldItem is IInternalLinkedFolder linkedFolder && linkedFolder.ParentFolder == newParentFolder &&
                isCopyLinkedFolderAllowed)
            {
                // this is a special case - this instance of ItemUpdater only cannot handle copy / move (just rename) of a 
                // linked folder because its local path remains the same. The linked folder's server copy, however, is a new
                // folder and therefore will be synced.
                newItem = this.itemFactory.CreateLinkedFolder(Guid.NewGuid(), new PathMapping(linkedFolder.ServerPath, newParentFolder.LocalPath?.Append(newName)), linkedFolder.LinkPath.Parent.Append(newName));
            }
            else if (versionType == ItemVersionType.Local)
            {
                newItem = this.GetOrCreateItemByKey(new LocalItemKey(newParentFolder.LocalPath.Append(newName), entryType), ItemVersionType.Local);
            }
            else if (oldParentFolder.EffectiveServerPath == newParentFolder.EffectiveServerPath)
            {
                newItem = this.GetOrCreateItemByKey(new ServerItemKey(newParentFolder.ServerPath.Append(newName), newParentFolder.ServerFileSpacePath, entryType), ItemVersionType.Server);
            }
            else
            {
                // a bit tricky - because there is no linked folder on local-only scenario...
                newItem = this.GetOrCreateItemByKey(new EffectiveServerPathItemKey(newParentFolder.EffectiveServerPath.Append(newName), entryType), ItemVersionType.Server);
            }

            Guard.Assert(newItem.ID != oldItem.ID, "newItem.ID != oldItem.ID");

            this.CopyItemVersion(versionType, oldItem, newItem);

            if (preserveSyncHistory)
            {
                this.CopySyncHistory(oldItem, newItem);
            }

            IInternalFolder oldFolder = oldItem as IInternalFolder;
            if (oldFolder != null)
            {
                var newFolder = (IInternalFolder) newItem;

                if (versionType == ItemVersionType.Local)
                {
                    this.CopyFolderSyncEnabledState(oldFolder, newFolder);
                }

                foreach (IInternalItem child in oldFolder.Children.Where(item => item.InternalGetVersion(versionType).State == ItemVersionState.Exists))
                {
                    string shortName = child.LocalPath?.Name ?? child.ServerPath.Name;
                    this.CloneItemVersion(child, versionType, newFolder, shortName, isCopyLinkedFolderAllowed, preserveSyncHistory);
                }
            }

            return newItem;
        }

        private void CopyItemVersion(ItemVersionType versionType, IInternalItem fromItem, IInternalItem toItem)
        {
            Guard.Assert(fromItem.ID != toItem.ID, "fromItem.ID != toItem.ID");

            IInternalItemVersion fromVersion = fromItem.InternalGetVersion(versionType);

            switch (fromVersion.State)
            {
                case ItemVersionState.NotMapped:
                    toItem.MarkVersionAsNotMapped(versionType);
                    break;
                case ItemVersionState.Exists:
                    SetVersionMetadata(toItem, versionType, fromVersion.Metadata);
                    break;
                case ItemVersionState.DoesNotExist:
                    toItem.MarkVersionAsNonexistent(versionType);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Item version state '{fromVersion.State}' is not supported");
            }

            if (versionType == ItemVersionType.Local)
            {
                // copying additional server data
                var fromFolder = fromItem as IInternalFolder;
                if (fromFolder != null)
                {
                    var fromLinkedFolder = fromItem as IInternalLinkedFolder;
                    var toLinkedFolder = toItem as IInternalLinkedFolder;
                    if (fromLinkedFolder != null && toLinkedFolder != null)
                    {
                        this.CopyLinkedFolderServerRevision(fromLinkedFolder, toLinkedFolder);
                        this.CopyLinkedFolderServerPermissions(fromLinkedFolder, toLinkedFolder);
                        this.CopyFolderSyncEnabledState(fromLinkedFolder, toLinkedFolder);
                    }
                    else
                    {
                        var toFolder = (IInternalFolder) toItem;
                        this.CopyServerPermissions(fromFolder, toFolder);
                        this.CopyFolderSyncEnabledState(fromFolder, toFolder);
                    }
                }

                var fromFile = fromItem as IInternalFile;
                if (fromFile != null)
                {
                    var toFile = (IInternalFile)toItem;

                    this.CopyServerPermissions(fromFile, toFile);
                    this.CopyFileServerLock(fromFile, toFile);
                }
            }
        }

        private void CopyItemVersion(ItemVersionType versionType, ItemDto fromItemDto, IInternalItem toItem)
        {
            Guard.Assert(fromItemDto.ID != toItem.ID, "fromItemDto.ID != toItem.ID");

            IItemVersionDto fromVersion = versionType == ItemVersionType.Local ? fromItemDto.LocalVersionBase : fromItemDto.ServerVersionBase;

            switch (fromVersion.State)
            {
                case ItemVersionState.NotMapped:
                    toItem.MarkVersionAsNotMapped(versionType);
                    break;
                case ItemVersionState.Exists:
                    SetVersionMetadata(toItem, versionType, fromVersion.Metadata);
                    break;
                case ItemVersionState.DoesNotExist:
                    toItem.MarkVersionAsNonexistent(versionType);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Item version state '{fromVersion.State}' is not supported");
            }

            if (versionType == ItemVersionType.Local)
            {
                // copying additional server data
                var fromFolderDto = fromItemDto as FolderDto;
                if (fromFolderDto != null)
                {
                    if (fromFolderDto.LinkPath != null && toItem is IInternalLinkedFolder)
                    {
                        var toLinkedFolder = (IInternalLinkedFolder)toItem;

                        this.CopyLinkedFolderServerRevision(fromFolderDto, toLinkedFolder);
                        this.CopyLinkedFolderServerPermissions(fromFolderDto, toLinkedFolder);
                        this.CopyFolderSyncEnabledState(fromFolderDto, toLinkedFolder);
                    }
                    else
                    {
                        var toFolder = (IInternalFolder)toItem;

                        this.CopyServerPermissions(fromFolderDto, toFolder);
                        this.CopyFolderSyncEnabledState(fromFolderDto, toFolder);
                    }
                }

                var fromFileDto = fromItemDto as FileDto;
                if (fromFileDto != null)
                {
                    var toFile = (IInternalFile)toItem;

                    this.CopyServerPermissions(fromFileDto, toFile);
                    this.CopyFileServerLock(fromFileDto, toFile);
                }
            }
        }

        private void CopySyncHistory(IInternalItem fromItem, IInternalItem toItem)
        {
            IInternalFolder fromFolder = fromItem as IInternalFolder;
            if (fromFolder != null)
            {
                IInternalFolder toFolder = (IInternalFolder)toItem;
                toFolder.WasSynced = fromFolder.WasSynced;
            }

            IInternalFile fromFile = fromItem as IInternalFile;
            if (fromFile != null)
            {
                IInternalFile toFile = (IInternalFile)toItem;
                toFile.LastSyncedVersionHash = fromFile.LastSyncedVersionHash;
            }
        }

        private void CopySyncHistory(ItemDto fromItemDto, IInternalItem toItem)
        {
            FolderDto fromFolderDto = fromItemDto as FolderDto;
            if (fromFolderDto != null)
            {
                IInternalFolder toFolder = (IInternalFolder) toItem;
                toFolder.WasSynced = fromFolderDto.WasSynced;
            }

            FileDto fromFileDto = fromItemDto as FileDto;
            if (fromFileDto != null)
            {
                IInternalFile toFile = (IInternalFile) toItem;
                toFile.LastSyncedVersionHash = fromFileDto.LastSyncedVersionHash;
            }
        }

        private void CopyFolderSyncEnabledState(IInternalFolder fromFolder, IInternalFolder toFolder)
        {
            SelectiveSyncSetting setting;
            if (fromFolder.ServerVersion.State == ItemVersionState.Exists && this.selectiveSyncSettingsManager.TryGet(fromFolder.GetServerKey(), out setting))
            {
                this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(toFolder.ServerPath, toFolder.ServerFileSpacePath, setting.SelectiveSyncState));
            }

            if (fromFolder.IsSyncEnabled)
            {
                if (!toFolder.ParentFolder.IsSyncEnabled)
                {
                    this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(toFolder.ServerPath, toFolder.ServerFileSpacePath, SelectiveSyncState.Enabled));
                }

                this.EnableItemSync(toFolder);
            }
            else
            {
                if (toFolder.ParentFolder.IsSyncEnabled)
                {
                    this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(toFolder.ServerPath, toFolder.ServerFileSpacePath, SelectiveSyncState.Disabled));
                }

                this.DisableItemSync(toFolder);
            }
        }

        private void CopyFolderSyncEnabledState(FolderDto fromFolderDto, IInternalFolder toFolder)
        {
            SelectiveSyncSetting setting;
            if (fromFolderDto.ServerVersion.State == ItemVersionState.Exists && this.selectiveSyncSettingsManager.TryGet(fromFolderDto.GetServerKey(), out setting))
            {
                this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(toFolder.ServerPath, toFolder.ServerFileSpacePath, setting.SelectiveSyncState));
            }

            if (fromFolderDto.IsSyncEnabled)
            {
                if (!toFolder.ParentFolder.IsSyncEnabled)
                {
                    this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(toFolder.ServerPath, toFolder.ServerFileSpacePath, SelectiveSyncState.Enabled));
                }

                this.EnableItemSync(toFolder);
            }
            else
            {
                if (toFolder.ParentFolder.IsSyncEnabled)
                {
                    this.selectiveSyncSettingsManager.AddOrUpdate(new SelectiveSyncSetting(toFolder.ServerPath, toFolder.ServerFileSpacePath, SelectiveSyncState.Disabled));
                }

                this.DisableItemSync(toFolder);
            }
        }

        private void CopyLinkedFolderServerRevision(IInternalLinkedFolder fromLinkedFolder, IInternalLinkedFolder toLinkedFolder)
        {
            if (fromLinkedFolder.ServerRevision.HasValue)
            {
                toLinkedFolder.SetServerRevision(fromLinkedFolder.ServerRevision.Value);
            }
        }

        private void CopyLinkedFolderServerRevision(FolderDto fromFolderDto, IInternalLinkedFolder toLinkedFolder)
        {
            Guard.Assert(fromFolderDto.LinkPath != null, "fromFolderDto.LinkPath != null");

            if (fromFolderDto.ServerRevision.HasValue)
            {
                toLinkedFolder.SetServerRevision(fromFolderDto.ServerRevision.Value);
            }
        }

        private void CopyFileServerLock(IInternalFile fromFile, IInternalFile toFile)
        {
            if (fromFile.ServerLock != null)
            {
                toFile.ServerLock = fromFile.ServerLock.ChangeLockServerPath(toFile.ServerPath);
            }
        }

        private void CopyFileServerLock(FileDto fromFileDto, IInternalFile toFile)
        {
            if (fromFileDto.ServerLock != null)
            {
                toFile.ServerLock = fromFileDto.ServerLock.ChangeLockServerPath(toFile.ServerPath);
            }
        }
        #endregion
    }
}
