/*
 * Records changes reported by the server and by the local file system into the item map, and
 * declares events for item, share invitation and mapping changes. Most server-side entry points
 * check their arguments, build event properties from the modifier, revision and update option, and
 * pass a lambda holding the actual map change to RevisionedItemUpdate or RevisionedUpdate,
 * together with the item key or file space the change belongs to. Local entry points follow the
 * same pattern through UpdateLocalVersion with the caller's original LocalRevision. Operations
 * that finish on the spot, such as conflict resolution and mapping a linked folder, advance the
 * shared LocalRevision themselves through IncrementLocalRevision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Transactions;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Collections;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// An object that helps process item-related actions.
    /// </summary>
    internal sealed partial class ItemUpdater
    {
        #region Events

        public event EventHandler<ItemChangedEventArgs> ItemChanged;
        public event EventHandler<ItemRemovedEventArgs> ItemRemoved;

        public event EventHandler<ShareInvitationChangedEventArgs> ShareInvitationChanged;
        public event EventHandler<ShareInvitationRemovedEventArgs> ShareInvitationRemoved;

        public event EventHandler<MappingChangedEventArgs> MappingChanged;
        public event EventHandler<MappingRemovedEventArgs> MappingRemoved;

        #endregion

        /// <summary>
        /// Item lookup by key, ID, path and linked server path; each handler reads the current item
        /// from here before deciding whether to create, change or skip it.
        /// </summary>
        private readonly ItemMap map;
        private readonly ItemLocalPathGenerator itemLocalPathGenerator;
        private readonly ItemStateProvider itemStateProvider;
        private readonly ItemProcessingManager itemProcessingManager;
        private readonly ItemFactory itemFactory;
        private readonly NameConflictManager nameConflictManager;
        private readonly IItemRepository itemRepository;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly IItemManagerConfigurationProvider configurationProvider;
        private readonly ItemStateMachineManager itemStateMachineManager;
        private readonly ISyncScheduleProvider syncScheduleProvider;
        private readonly ShareInvitationManager shareInvitationManager;
        private readonly IMappingValidator mappingValidator;
        private readonly ISelectiveSyncSettingsManager selectiveSyncSettingsManager;
        private readonly IMappingSettingsManager mappingSettingsManager;

        /// <summary>
        /// A dictionary where the key is a variation key and the value is a removed item.
        /// </summary>
        /// <remarks>
        /// The reason why we need this dictionary is in improving performance of paste operation.
        /// Without this dictionary we would need twice more database operations for paste.
        /// E.g.: when pasting Folder1 into Folder2 we need to find removed folder in the source folder (Folder1) and then in the target folder (Folder2).
        /// With the dictionary we will find the removed folder in the first iteration and then will be able to lookup it in the dictionary.
        /// </remarks>
        private readonly ShrinkableDictionary<Guid, ItemDto> removedItems = new ShrinkableDictionary<Guid, ItemDto>();
        /// <summary>
        /// Event properties collected per server item key, as a list so one key can hold several
        /// entries; LinkFolder adds the linked folder's creation details here through
        /// AddEventProperties.
        /// </summary>
        private readonly ShrinkableDictionary<ServerItemKey, List<ItemServerEventProperties>> itemsEventDetails = new ShrinkableDictionary<ServerItemKey, List<ItemServerEventProperties>>();

        #region Constructor

        public ItemUpdater(ItemMap map, ItemLocalPathGenerator itemLocalPathGenerator, ItemStateProvider itemStateProvider, ItemProcessingManager itemProcessingManager, ItemFactory creator, ShareInvitationManager shareInvitationManager, NameConflictManager nameConflictManager, IItemRepository itemRepository, IFileSystemEntryFilter fileSystemEntryFilter, IItemManagerConfigurationProvider configurationProvider, ItemStateMachineManager itemStateMachineManager, ISyncScheduleProvider syncScheduleProvider, IMappingValidator mappingValidator, ISelectiveSyncSettingsManager selectiveSyncSettingsManager, IMappingSettingsManager mappingSettingsManager)
        {
            // Every dependency is checked for null except shareInvitationManager,
            // selectiveSyncSettingsManager and mappingSettingsManager, which are stored as passed.
            Guard.NotNull(map, "map");
            Guard.NotNull(itemLocalPathGenerator, "itemLocalPathGenerator");
            Guard.NotNull(itemStateProvider, "itemStateProvider");
            Guard.NotNull(itemProcessingManager, "itemProcessingManager");
            Guard.NotNull(creator, "creator");
            Guard.NotNull(nameConflictManager, "nameConflictManager");
            Guard.NotNull(itemRepository, "itemRepository");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(configurationProvider, "configurationProvider");
            Guard.NotNull(itemStateMachineManager, "itemStateMachineManager");
            Guard.NotNull(syncScheduleProvider, "syncScheduleProvider");
            Guard.NotNull(mappingValidator, "mappingValidator");

            this.map = map;
            this.itemLocalPathGenerator = itemLocalPathGenerator;
            this.itemStateProvider = itemStateProvider;
            this.itemProcessingManager = itemProcessingManager;
            itemFactory = creator;
            this.nameConflictManager = nameConflictManager;
            this.itemRepository = itemRepository;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.configurationProvider = configurationProvider;
            this.itemStateMachineManager = itemStateMachineManager;
            this.syncScheduleProvider = syncScheduleProvider;
            this.shareInvitationManager = shareInvitationManager;
            this.mappingValidator = mappingValidator;
            this.selectiveSyncSettingsManager = selectiveSyncSettingsManager;
            this.mappingSettingsManager = mappingSettingsManager;

            // The transaction queue wraps the same repository this updater uses and is labelled
            // with that repository's DisplayName.
            RepositoryTransactionQueue = new RepositoryTransactionQueue(this.itemRepository, this.itemRepository.DisplayName);
            // The local revision starts at zero and only moves forward through
            // IncrementLocalRevision.
            LocalRevision = new LocalRevision(0);
        }

        #endregion

        #region Properties

        /// <summary>
        /// LocalRevision is replaced as a whole rather than changed in place:
        /// IncrementLocalRevision assigns the value returned by Increment back to this property.
        /// </summary>
        public LocalRevision LocalRevision { get; private set; }
        public RepositoryTransactionQueue RepositoryTransactionQueue { get; private set; }

        private long lastChangeSequenceNumber;
        /// <summary>
        /// Interlocked.Read makes the 64-bit read atomic even in a 32-bit process, where a plain
        /// long read could tear.
        /// </summary>
        public long LastChangeSequenceNumber { get { return Interlocked.Read(ref lastChangeSequenceNumber); } }

        #endregion

        #region Server Version Metadata

        /// <summary>
        /// Applies server metadata for one entry: the item is found or created by its server key,
        /// its server version metadata is set, and the whole step runs inside RevisionedItemUpdate
        /// with the given revision and option.
        /// </summary>
        public void SetServerVersionMetadata(ServerPath path, ServerPath fileSpacePath, DateTime? lastEventDate, FileSystemEntryMetadata metadata, GuidIdentity modifierIdentity, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
            Guard.NotNull(metadata, "metadata");
            Guard.Requires(revision > 0, "revision");

            // The returned properties may be null, which is why the DTO assignment below checks
            // for null first.
            var eventProperties = GetItemServerEventProperties(modifierIdentity, revision, revisionUpdateOption, lastEventDate);
            // The key includes the entry type, so a file and a folder at the same path and file
            // space are separate keys.
            var itemKey = new ServerItemKey(path, fileSpacePath, metadata.Type);

            RevisionedItemUpdate(
                () =>
                {
                    var isNewItem = false;

                    var item = map.FindMappedItem(itemKey);
                    if (item == null)
                    {
                        // With no mapped item for the key, a new item is created from the server
                        // side and flagged so its first state can be captured below.
                        item = CreateNewItem(itemKey, ItemVersionType.Server);
                        isNewItem = true;
                    }

                    SetVersionMetadata(item, ItemVersionType.Server, metadata);
                    // The DTO is taken after the metadata is set, so for a new item it records the
                    // item as first seen from the server.
                    if (isNewItem && eventProperties != null)
                        eventProperties.OriginalItemDto = item.ConvertToDto();

                    var folder = item as IInternalFolder;
                    // Folders, both new and existing, get their selective sync settings applied
                    // each time their server metadata is set.
                    if (folder != null)
                        EnsureSelectiveSyncSettingsApplied(folder);
                },
                itemKey,
                eventProperties,
                revisionUpdateOption);
        }

        /// <summary>
        /// Marks the server version as gone; unless preservePendingMoves is true, pending moves in
        /// the item's subtree are broken first, so no move in that subtree stays pending on an item
        /// the server no longer has.
        /// </summary>
        public void MarkServerVersionAsNonexistent(ServerItemKey itemKey, long revision, RevisionUpdateOption revisionUpdateOption, GuidIdentity modifierIdentity = null, bool preservePendingMoves = false)
        {
            Guard.NotNull(itemKey, "itemKey");
            Guard.Requires(revision > 0, "revision");

            var eventProperties = GetItemServerEventProperties(modifierIdentity, revision, revisionUpdateOption);

            RevisionedItemUpdate(
                () =>
                {
                    if (!preservePendingMoves)
                    {
                        var item = map.FindMappedItem(itemKey);
                        if (item != null)
                        {
                            BreakPendingMovesInSubTree(item);
                        }
                    }

                    MarkVersionAsNonexistent(itemKey, ItemVersionType.Server);
                },
                itemKey,
                eventProperties,
                revisionUpdateOption);
        }

        /// <summary>
        /// File locks belong to the file space rather than one item, so the revisioned update is
        /// tied to the file space found for fileSpacePath and the two-argument overload does the
        /// work.
        /// </summary>
        public void SetServerFileLock(ServerFileLock fileLock, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(fileLock, "fileLock");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
            Guard.Requires(revision > 0, "revision");

            var eventProperties = GetItemServerEventProperties(null, revision, revisionUpdateOption);

            RevisionedUpdate(
                () => SetServerFileLock(fileLock, fileSpacePath),
                GetFileSpace(fileSpacePath),
                eventProperties,
                revisionUpdateOption);
        }

        public void RemoveServerFileLock(ServerPath path, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(fileSpacePath, "fileSpacePath");
            Guard.Requires(revision > 0, "revision");

            var eventProperties = GetItemServerEventProperties(null, revision, revisionUpdateOption);

            RevisionedUpdate(
                () => RemoveServerFileLock(path, fileSpacePath),
                GetFileSpace(fileSpacePath),
                eventProperties,
                revisionUpdateOption);
        }

        public void SetPermission(ServerItemKey itemKey, Permission permission, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");
            Guard.NotNull(permission, "permission");
            Guard.Requires(revision > 0, "revision");

            var eventProperties = GetItemServerEventProperties(null, revision, revisionUpdateOption);

            // Permission changes are likewise tracked against the item's file space, not the item
            // key.
            RevisionedUpdate(
                () => SetPermission(itemKey, permission),
                GetFileSpace(itemKey.FileSpacePath),
                eventProperties,
                revisionUpdateOption);
        }

        public void RemovePermission(ServerItemKey itemKey, Identity identity, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");
            Guard.NotNull(identity, "identity");
            Guard.Requires(revision > 0, "revision");

            var eventProperties = GetItemServerEventProperties(null, revision, revisionUpdateOption);

            RevisionedUpdate(
                () => RemovePermission(itemKey, identity),
                GetFileSpace(itemKey.FileSpacePath),
                eventProperties,
                revisionUpdateOption);
        }

        public void ReplacePermissions(ServerItemKey itemKey, IEnumerable<Permission> permissions, long revision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");
            Guard.NotNull(permissions, "permissions");
            Guard.Requires(revision > 0, "revision");

            var eventProperties = GetItemServerEventProperties(null, revision, revisionUpdateOption);

            RevisionedUpdate(
                () => ReplacePermissions(itemKey, permissions),
                GetFileSpace(itemKey.FileSpacePath),
                eventProperties,
                revisionUpdateOption);
        }

        /// <summary>
        /// Unlike the other server handlers, the item must already be mapped: a missing item throws
        /// before any update is queued.
        /// </summary>
        public void ReplaceTags(ServerItemKey itemKey, long revision, string[] tags, RevisionUpdateOption revisionUpdateOptions)
        {
            Guard.NotNull(itemKey, "itemKey");
            Guard.Requires(revision > 0, "revision");

            var item = map.FindMappedItem(itemKey);
            if (item == null)
                throw new ItemException("Cannot find item.", itemKey.Path);

            // Event properties are built directly with only the revision, leaving modifier and
            // date null, instead of going through GetItemServerEventProperties.
            var eventProperties = new ItemServerEventProperties(null, null, revision, null);

            RevisionedItemUpdate(
                () => ReplaceTags(itemKey, tags),
                itemKey,
                eventProperties,
                revisionUpdateOptions);
        }

        /// <summary>
        /// Sets the file space revision directly, outside any revisioned update; an unknown file
        /// space throws.
        /// </summary>
        public void SetServerFileSpaceRevision(ServerPath path, long revision)
        {
            Guard.NotNull(path, "path");
            Guard.Requires(revision > 0, "revision");

            var fileSpace = map.FindFileSpace(path);
            if (fileSpace == null)
                throw new ItemException("Cannot find file space.", path);

            fileSpace.SetServerRevision(revision);
        }

        /// <summary>
        /// Throws both when the file space is missing and when its server revision was never set,
        /// so callers always get a real value.
        /// </summary>
        public long GetServerFileSpaceRevision(ServerPath path)
        {
            Guard.NotNull(path, "path");

            var fileSpace = map.FindFileSpace(path);
            if (fileSpace == null || !fileSpace.ServerRevision.HasValue)
                throw new ItemException("Cannot find file space with set revision.", path);

            return fileSpace.ServerRevision.Value;
        }

        #endregion

        #region Local Version Metadata

        /// <summary>
        /// Applies local file system metadata to the item found or created by local path and type,
        /// inside UpdateLocalVersion with the caller's original local revision.
        /// </summary>
        public void SetLocalVersionMetadata(LocalPath path, FileSystemEntryMetadata metadata, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(path, "path");
            Guard.NotNull(metadata, "metadata");

            var itemKey = new LocalItemKey(path, metadata.Type);

            UpdateLocalVersion(
                () =>
                {
                    #region Work Around: Recalculate File Hash Lost Event

                    // While we wait for the File System Agent to fix the problem,
                    // The Sync Service uses this work around to handle "recalculate file hash" scenario.
                    if (metadata.Type == FileSystemEntryType.File)
                    {
                        // The cast holds because the entry type was just checked to be File.
                        var fileMetadata = (FileMetadata)metadata;
                        // A file event without a hash can keep the existing local hash, but only
                        // when the item still exists locally and the metadata matches on
                        // content-related fields; otherwise the hashless metadata is applied as it
                        // came.
                        if (fileMetadata.Hash == null)
                        {
                            var existingItem = map.FindMappedItem(itemKey);
                            if (existingItem != null && existingItem.LocalVersion.State == ItemVersionState.Exists)
                            {
                                var existingFileMetadata = (FileMetadata)existingItem.LocalVersion.Metadata;
                                if (fileMetadata.Equals(existingFileMetadata, FileMetadataCompareMode.ContentModificationRelatedOnly))
                                {
                                    // WithNewHash yields metadata carrying the old hash, and it
                                    // replaces the captured metadata variable used by
                                    // SetVersionMetadata below.
                                    metadata = fileMetadata.WithNewHash(existingFileMetadata.Hash);
                                }
                            }
                        }
                    }

                    #endregion

                    var item = GetOrCreateItemByKey(itemKey, ItemVersionType.Local);
                    SetVersionMetadata(item, ItemVersionType.Local, metadata);
                },
                 itemKey,
                 originalRevision,
                 revisionUpdateOption);
        }

        /// <summary>
        /// Local counterpart of MarkServerVersionAsNonexistent: pending moves in the subtree are
        /// broken first unless preservePendingMoves is set.
        /// </summary>
        public void MarkLocalVersionAsNonexistent(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption, bool preservePendingMoves = false)
        {
             Guard.NotNull(itemKey, "itemKey");

            UpdateLocalVersion(
                () =>
                {
                    if (!preservePendingMoves)
                    {
                        var item = map.FindMappedItem(itemKey);
                        if (item != null)
                        {
                            BreakPendingMovesInSubTree(item);
                        }
                    }


                    MarkVersionAsNonexistent(itemKey, ItemVersionType.Local);
                },
                itemKey,
                originalRevision,
                revisionUpdateOption);
        }

        public void UnmapItemLocally(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");

            // Unmaps the item and its subtree on the local side as one local-version update.
            UpdateLocalVersion(() => UnmapItemWithSubtreeLocally(itemKey), itemKey, originalRevision, revisionUpdateOption);
        }

        public void MarkLocalVersionAsNotMapped(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");

            UpdateLocalVersion(() => MarkLocalVersionAsNotMapped(itemKey), itemKey, originalRevision, revisionUpdateOption);
        }

        /// <summary>
        /// The item is looked up by server key before the update is queued and must be mapped,
        /// otherwise an ItemException is thrown.
        /// </summary>
        public void MarkNotMappedLocalVersionAsNonexistent(ServerItemKey itemKey, bool includeSubtree, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");

            var item = map.FindMappedItem(itemKey);
            if (item == null)
                throw new ItemException(string.Format("Cannot find mapped item {0}", itemKey));

			UpdateLocalVersion(
                () =>
                {
                    if (includeSubtree)
                    {
                        // Each entry of the subtree is rechecked inside the loop, because marking
                        // one entry can change whether a later entry's local key is mapped.
                        var subtree = item.GetItemWithDescendants(TraversalDirection.Down);
                        foreach (var subitem in subtree)
                        {
                            // have to recheck mapping status as the situation might change as we iterate through subtree
                            if (map.FindMappedItem(subitem.GetLocalKey()) == null && !DoesItemConflictWithLocallyMappedItem(subitem))
                            {
                                subitem.MarkNotMappedLocalVersionAsNonexistent();
                            }
                        }
                    }
                    else
                    {
                        // have to recheck mapping status as the situation might change
                        if (map.FindMappedItem(item.GetLocalKey()) == null)
                        {
                        item.MarkNotMappedLocalVersionAsNonexistent();
                        }
                    }
                },
                item.GetLocalKey(),
                originalRevision,
                revisionUpdateOption);
        }

        public void MarkNonexistentLocalVersionAsNotMapped(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(itemKey, "itemKey");

            UpdateLocalVersion(() => MarkNonexistentLocalVersionAsNotMapped(itemKey), itemKey, originalRevision, revisionUpdateOption);
        }

        /// <summary>
        /// Moves the local revision one step forward; methods that change items outside
        /// UpdateLocalVersion call this after their change.
        /// </summary>
        public void IncrementLocalRevision()
        {
            LocalRevision = LocalRevision.Increment();
        }

        #endregion

        #region Operations With User Interaction

        public void ResolveVersionConflict(Guid itemID, FileHash conflictFileHash)
		{
            Guard.NotNull(conflictFileHash, "conflictFileHash");

            // The as-cast turns a non-file item into null, so a folder ID fails with the same
            // not-found error as an unknown ID.
            var file = map.FindItem(itemID) as File;
            if (file == null)
                throw new ItemException("Cannot find file: " + itemID);

            // Only a file waiting for version conflict resolution accepts this call; any other
            // state throws.
            if (file.State != ItemState.ShouldResolveVersionConflict)
                throw new ItemException("Operation is not valid.", file);

            file.ResolveVersionConflict(conflictFileHash);
            // The revision is bumped after the file accepts the chosen hash, so a throw above
            // leaves LocalRevision unchanged.
            IncrementLocalRevision();
        }

        public void ResolveNameConflict(Guid itemID, string newName)
        {
            Guard.NotNullOrEmpty(newName, "newName");

            var item = map.FindItem(itemID);
            if (item == null)
                throw new ItemException("Cannot find item " + itemID);

            if (item.State != ItemState.ShouldResolveNameConflict)
                throw new ItemException("Operation is not valid.", item);

            // Only the last path segment changes: a file at docs\report.txt with newName "report
            // (2).txt" gets the path docs\report (2).txt.
            var newPath = item.LocalPath.ReplaceLastSegment(newName);
            // The rename is refused when the path generator reports the new path as taken, so two
            // items never share a local path through this call.
            if (!itemLocalPathGenerator.IsPathAvailable(newPath))
                throw new ItemException("New item path is in use:" + newPath);

            RenameItemInPlace(item, newName);
            IncrementLocalRevision();
        }

        #endregion

        #region Synchronized Folders

        /// <summary>
        /// Links a shared server folder into the current user's file space; the grantor of the
        /// share is looked up first and used as the modifier in the event properties.
        /// </summary>
        public void LinkFolder(ServerPath serverPath, ServerPath linkPath, long syncFolderRevision, RevisionUpdateOption revisionUpdateOption, DateTime? linkCreationDate, bool isSyncedByDefault)
        {
            Guard.NotNull(serverPath, "serverPath");
            Guard.NotNull(linkPath, "linkPath");
            Guard.Requires(syncFolderRevision > 0, "syncFolderRevision");

            var grantorIdentity = GetGrantorIdentity(serverPath);

            var eventProperties = GetItemServerEventProperties(grantorIdentity, syncFolderRevision, revisionUpdateOption);

            // The update is tied to the current user's file space folder, because the link is
            // created there rather than in the shared folder's own file space.
            RevisionedUpdate(
                () => LinkFolder(serverPath, linkPath, linkCreationDate, isSyncedByDefault),
                map.CurrentUserFileSpaceFolder,
                eventProperties,
                revisionUpdateOption);

            // The creation details are keyed with the server path as both path and file space
            // path, the linked folder being the root of its own file space.
            var itemCreationDetailsKey = new ServerItemKey(serverPath, serverPath, FileSystemEntryType.Folder);
            var itemCreationDetails = new ItemServerEventProperties(grantorIdentity, null, syncFolderRevision, linkCreationDate);
            // These details are stored only after RevisionedUpdate returns, so a throwing update
            // leaves no creation entry behind.
            AddEventProperties(itemCreationDetailsKey, itemCreationDetails);
        }

        public void UnlinkFolder(ServerPath path, long syncFolderRevision, RevisionUpdateOption revisionUpdateOption)
        {
            Guard.NotNull(path, "path");
            Guard.Requires(syncFolderRevision > 0, "syncFolderRevision");

            var eventProperties = GetItemServerEventProperties(null, syncFolderRevision, revisionUpdateOption);

            // Unlinking is also tracked against the current user's file space folder, with no
            // modifier identity.
            RevisionedUpdate(
                () => UnlinkFolder(path),
                map.CurrentUserFileSpaceFolder,
                eventProperties,
                revisionUpdateOption);
        }

        public void MapLinkedFolder(ServerPath path, FolderMetadata metadata)
        {
            Guard.NotNull(path, "path");

            // ToArray materializes the linked folders before filtering; SingleOrDefault returns
            // null for no match, which throws below, and throws itself if more than one linked
            // folder at that path waits to be mapped.
            var linkedFolder = map.FindLinkedFolders(path)
                                  .ToArray()
                                  .SingleOrDefault(x => x.State == ItemState.ShouldMap);
            if (linkedFolder == null)
                throw new ItemException("Cannot find linked folder.", path);

            List<ItemDto> existingAssociatedFolders = null;
            // A folder already mapped at the linked folder's local path would clash with it, so
            // its contents are handled before the linked folder takes that path.
            var existingFolder = map.FindMappedItem<IInternalFolder>(linkedFolder.LocalPath);
            if(existingFolder != null)
            {
                Logger.Debug("Will merge local folder metadata with linked folder for '{0}'.",
                    linkedFolder.LocalPath);

                // DTOs are taken of every descendant that exists locally, so their local metadata
                // can be reapplied after the old folder is unmapped.
                existingAssociatedFolders = existingFolder.GetDescendants(TraversalDirection.Down)
                    .Where(i => i.LocalVersion.State == ItemVersionState.Exists)
                    .Select(i => i.ConvertToDto())
                    .ToList();

                // Unmapping the old folder's local version frees its path for the linked folder.
                existingFolder.MarkVersionAsNotMapped(ItemVersionType.Local);
            }

            linkedFolder.SetVersionMetadata(ItemVersionType.Local, metadata);
            // Once the linked folder has its local metadata, each child is tried for local
            // mapping.
            linkedFolder.Children.ForEach(TryMapLocalVersion);

            if(existingAssociatedFolders != null)
            {
                Logger.Debug("Merging local folder metadata with linked folder for '{0}'.",
                    linkedFolder.LocalPath);

                foreach (var associatedFolder in existingAssociatedFolders)
                {
                    // Each saved descendant is found or created again by its local key, now under
                    // the linked folder, and gets its old local metadata back.
                    var mergedFolder = GetOrCreateItemByKey(associatedFolder.GetLocalKey(), ItemVersionType.Local);
                    SetVersionMetadata(mergedFolder, ItemVersionType.Local, associatedFolder.LocalVersionBase.Metadata);
                }
            }

            // Mapping runs outside any revisioned update, so the local revision is advanced here
            // once all changes are applied.
            IncrementLocalRevision();
        }

        #endregion
    }
}
