/*
 * Keeps an in-memory index of synced items by local path and answers shell queries from it: icon
 * and share state, web page links for item actions, file sync details and sharing state. Two
 * dictionaries, item ID to local path and local path to item, are built in DoStart and cleared in
 * DoStop. All reads and writes of them go through one lock. Between start and stop, ItemChanged
 * and ItemRemoved events from the item manager keep the index current. When a change alters what
 * the shell would show, the change handler calls the OnShellItemInfoChanged hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.Entities.Shell;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Queries;

namespace Sync.Desktop.Core.Application.Shell.Impl {
    /// <summary>
    /// Base implementation of <see cref="IShellManager"/>.
    /// </summary>
    public class ShellManager : Service, IShellManager
    {
        /// <summary>
        /// Class-wide logger, used for the duplicate-path debug message and handed to the timing
        /// scopes around the shell queries.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards both dictionaries and their replacement in DoStart and DoStop; the handlers and
        /// FindItem touch them only while holding it, and re-entering it from GetItemDto is allowed
        /// because Monitor locks are reentrant.
        /// </summary>
        private readonly object itemsSyncRoot = new object();

        private readonly IConfigurationManager configurationManager;
        private readonly IFileSystem fileSystem;
        private readonly IFileSystemEntryFilter fileSystemEntryFilter;
        private readonly IItemManager itemManager;
        private readonly IWebCommandManager webCommandManager;
        /// <summary>
        /// Reverse index from item ID to the path the item is currently stored under, so a change
        /// or removal event can find and drop the stale path entry; null before DoStart and after
        /// DoStop.
        /// </summary>
        private Dictionary<Guid, LocalPath> itemPaths;
        /// <summary>
        /// Main lookup behind every query; holds one item per local path, and a later item for the
        /// same path replaces the earlier one.
        /// </summary>
        private Dictionary<LocalPath, ItemDto> itemsByLocalPath;

        /// <summary>
        /// Each dependency is checked with Guard.NotNull before it is stored; the path indexes stay
        /// null until the service starts.
        /// </summary>
        public ShellManager(IFileSystem fileSystem, IConfigurationManager configurationManager, IItemManager itemManager, IFileSystemEntryFilter fileSystemEntryFilter, IWebCommandManager webCommandManager)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
            Guard.NotNull(webCommandManager, "webCommandManager");

            this.fileSystem = fileSystem;
            this.configurationManager = configurationManager;
            this.itemManager = itemManager;
            this.fileSystemEntryFilter = fileSystemEntryFilter;
            this.webCommandManager = webCommandManager;
        }

        /// <summary>
        /// Gives subclasses access to the same item manager the index is built from.
        /// </summary>
        protected IItemManager ItemManager
        {
            get { return this.itemManager; }
        }

        /// <summary>
        /// Tracked paths get info built from item metadata. Untracked paths are checked on disk:
        /// folders that are reparse points or filtered, and filtered files, get the Ignore icon,
        /// and any other untracked path gets the Syncing icon. The lookup runs inside a timing
        /// scope with a 500 ms threshold.
        /// </summary>
        public ShellItemInfo GetShellItemInfo(LocalPath localPath) {
            Guard.NotNull(localPath, "localPath");

            using (new TimeMeasurementThreshold(TimeSpan.FromMilliseconds(500), "GetShellItemInfo", Logger)) {
                ItemDto item = this.FindItem(localPath);
                if (item != null) {
                    return GetShellItemInfo(item);
                }

                // A null folder info is taken to mean the path is not a folder, so the file filter
                // is applied to it instead.
                FolderInfo folderInfo = this.fileSystem.GetFolderInfo(localPath);
                bool isFolder = folderInfo != null;

                // Is ignored? ---------------------
                if ((isFolder && (folderInfo.Attributes & FileAttributes.ReparsePoint) != 0) || 
                    (isFolder && this.fileSystemEntryFilter.ShouldIgnoreFolder(localPath)) || 
                    (!isFolder && this.fileSystemEntryFilter.ShouldIgnoreFile(localPath))) {
                    return new ShellItemInfo { SyncIconType = ShellItemSyncIconType.Ignore };
                }

                //Not monitored
                return new ShellItemInfo { SyncIconType = ShellItemSyncIconType.Syncing };
            }
        }

        /// <summary>
        /// Returns null when the path is not tracked or when the item's available actions do not
        /// permit the requested page. For example, ShareInternally on a folder shared with the
        /// current user at FullControl gets a URL through CanManageInternalShare, while the same
        /// folder at ReadOnly gets null.
        /// </summary>
        public Uri GetShellItemPageUrl(LocalPath localPath, ItemPageAction action) {
            Guard.NotNull(localPath, "localPath");

            using (new TimeMeasurementThreshold(TimeSpan.FromMilliseconds(300), "GetShellItemPageUrl", Logger)) {
                ItemDto item = this.FindItem(localPath);

                // Not found? ---------------------
                if (item == null) {
                    return null;
                }

                // Get shell item info ---------------------
                ShellItemInfo shellItemInfo = GetShellItemInfo(item);
                ServerPath itemPath = item.PathMapping.ServerPath;
                // The file space path is passed only for items owned by someone else; for the
                // current user's own items it stays null.
                ServerPath spacePath = item.IsOwnedByCurrentUser ? null : item.ServerFileSpacePath;
                ItemActions itemActions = shellItemInfo.AvailableActions;

                // Action? ---------------------
                switch (action) {
                    // Open and BrowseFolder both use the BrowseFolder command and need
                    // CanOpenItemPage, which only SetFolderAction sets, so asking for a file's
                    // page gives null.
                    case ItemPageAction.BrowseFolder:
                    case ItemPageAction.Open: return itemActions.CanOpenItemPage ? this.webCommandManager.GetItemCommandUrl(ItemCommand.BrowseFolder, itemPath, spacePath) : null;
                    // Either starting a new internal share or managing an existing one is enough
                    // to get the share page.
                    case ItemPageAction.ShareInternally: return itemActions.CanShareInternally || itemActions.CanManageInternalShare ? this.webCommandManager.GetItemCommandUrl(ItemCommand.ShareInternally, itemPath, spacePath) : null;
                    // External sharing is served by the SendLink command.
                    case ItemPageAction.ShareExternally: return itemActions.CanShareExternally ? this.webCommandManager.GetItemCommandUrl(ItemCommand.SendLink, itemPath, spacePath) : null;
                    case ItemPageAction.ShowComments: return itemActions.CanShowComments ? this.webCommandManager.GetItemCommandUrl(ItemCommand.ShowComments, itemPath, spacePath) : null;
                    case ItemPageAction.ShowVersions: return itemActions.CanShowVersions ? this.webCommandManager.GetItemCommandUrl(ItemCommand.ShowVersions, itemPath, spacePath) : null;
                    // Any value outside the handled actions throws instead of returning null.
                    default: throw new ArgumentOutOfRangeException("action");
                }
            }
        }

        /// <summary>
        /// Throws NotFoundException when the path is not tracked or the tracked item is not a file.
        /// Otherwise it combines the cached file's server and local metadata, lock state and
        /// available actions into one result.
        /// </summary>
        public virtual FileSyncInfo GetFileSyncInfo(LocalPath localPath, bool includeCoeditors) {
            Guard.NotNull(localPath, "localPath");

            // Find item & metadatas ---------------------
            FileDto file = this.FindItem(localPath) as FileDto;
            if (file == null) {
                throw new NotFoundException(String.Format("File metadata not found: '{0}'", localPath));
            }

            // Server metadata feeds the server version info, which is left null unless the server
            // version state is Created, and the IsLatestVersion check, which compares the last
            // synced hash with the server hash.
            FileMetadata serverMetadata = file.ServerVersion.Metadata;
            // Local version info is always filled, but without a version number, which only the
            // server side carries.
            FileMetadata localMetadata = file.LocalVersion.Metadata;

            // Build infos ---------------------

            FileSyncInfo fileSyncInfo = new FileSyncInfo {
                LocalPath = file.PathMapping.LocalPath,
                ServerPath = file.PathMapping.ServerPath,
            };

            // Sync status
            fileSyncInfo.SyncStatus = file.IsIgnored || !file.DoesMatchPolicy || file.HasUnsupportedServerPath ? FileSyncStatus.Ignored
                : file.IsSynced ? FileSyncStatus.Synced
                : file.NeedsSync ? file.IsInProcess ? FileSyncStatus.Syncing : FileSyncStatus.NotSynced
                : FileSyncStatus.Unknown;

            // Current permission level
            fileSyncInfo.PermissionLevel = file.PermissionLevel;

            // Server version info
            fileSyncInfo.ServerVersionInfo = file.ServerVersion.State != ItemVersionState.Created ? null : new FileVersionInfo {
                Hash = serverMetadata.Hash,
                ModificationDate = serverMetadata.LastModifiedDate,
                Size = serverMetadata.Size,
                VersionNumber = serverMetadata.VersionNumber,
            };

            // Local version info
            fileSyncInfo.LocalVersionInfo = new FileVersionInfo {
                Hash = localMetadata.Hash,
                ModificationDate = localMetadata.LastModifiedDate,
                Size = localMetadata.Size,
            };

            // Get the server lock info
            fileSyncInfo.ServerLockInfo = this.GetServerLockInfo(file);

            // Get available actions
            fileSyncInfo.AvailableActions = GetAvailableActions(file);

            // Whether this version is the last known server version (up-to-date). Actually, just compare the version hashes of both the local and server files
            fileSyncInfo.IsLatestVersion = file.LastSyncedVersionHash == serverMetadata.Hash;

            // Get the server revision of the item
            fileSyncInfo.ItemServerVersionRevision = file.ServerVersion.Revision.GetValueOrDefault();

            // Status precedence: ignored, policy mismatch or unsupported server path gives
            // Ignored, then Synced, then NeedsSync splits into Syncing or NotSynced by
            // IsInProcess, otherwise Unknown. A missing server revision becomes the type's default
            // value.
            return fileSyncInfo;
        }

        /// <summary>
        /// Queries the item manager directly for every item with a created local version at or
        /// below the path, walking downward. SharedWithMe wins over Shared. For example, an
        /// unshared folder containing a subfolder shared with the current user reports
        /// SharedWithMe.
        /// </summary>
        public SharingState GetSharingState(LocalPath localPath) {
            Guard.NotNull(localPath, "localPath");

            IItemQueryWithOptions<IItem> query = ItemQueries.Create<IItem>()
                .Where(item => item.LocalVersion.State == ItemVersionState.Created && item.LocalPath.IsDescendantOrEqual(localPath))
                .WithOptions()
                .Traverse(TraversalDirection.Down)
                .Build();

            bool isSharedWithCurrentUser = false;
            bool hasAnyPermissions = false;

            // Every match is visited without stopping early; the flags only ever move from false
            // to true.
            this.itemManager.ForEachItem(query, item => {
                if (item.IsSharedWithCurrentUser) {
                    isSharedWithCurrentUser = true;
                }
                if (item.HasAnyPermissions) {
                    hasAnyPermissions = true;
                }
            });

            if (isSharedWithCurrentUser) {
                return SharingState.SharedWithMe;
            }

            if (hasAnyPermissions) {
                return SharingState.Shared;
            }

            return SharingState.NotShared;
        }

        /// <summary>
        /// Same lookup as FindItem, but throws NotFoundException instead of returning null,
        /// including when the service is not started.
        /// </summary>
        public ItemDto GetItemDto(LocalPath localPath) {
            Guard.NotNull(localPath, "localPath");

            lock (this.itemsSyncRoot) {
                ItemDto item = this.FindItem(localPath);
                if (item == null) {
                    throw new NotFoundException("Item not found");
                }

                return item;
            }
        }

        /// <summary>
        /// Subscribes before loading the snapshot and does both under the lock. Events raised on
        /// other threads during the load wait on the lock and are applied once both dictionaries
        /// exist, and no change falls between the query and the subscription.
        /// </summary>
        protected override void DoStart()
        {
            // Indexes only items with a local path and a created local version, the same rule
            // ItemChanged uses to drop items.
            IItemQueryWithOptions<IItem> query = ItemQueries.Create()
                .Where(i => i.LocalPath != null && i.LocalVersion.State == ItemVersionState.Created)
                .BuildWithDefaultOptions();

            lock (itemsSyncRoot) {
                this.itemManager.ItemChanged += this.ItemManagerOnItemChanged;
                this.itemManager.ItemRemoved += this.ItemManagerOnItemRemoved;

                this.itemsByLocalPath = new Dictionary<LocalPath, ItemDto>();
                foreach (ItemDto item in this.itemManager.FindItems(query)) {
                    LocalPath localPath = item.PathMapping.LocalPath;
                    // Two items on one path are logged at debug level, and the item enumerated
                    // later keeps the slot.
                    if (this.itemsByLocalPath.ContainsKey(localPath)) {
                        Logger.Debug("Got multiple items for same local path: '{0}' and '{1}'.", item, this.itemsByLocalPath[localPath]);
                    }
                    this.itemsByLocalPath[localPath] = item;
                }

                // Built from the surviving values, so each ID maps to the path it ended up under,
                // and an item that lost a duplicate path has no entry.
                this.itemPaths = this.itemsByLocalPath.Values.ToDictionary(i => i.ID, i => i.PathMapping.LocalPath);
            }
        }

        /// <summary>
        /// After stop, FindItem returns null, so shell info falls back to disk checks and the other
        /// lookups report not found.
        /// </summary>
        protected override void DoStop()
        {
            this.itemManager.ItemChanged -= this.ItemManagerOnItemChanged;
            this.itemManager.ItemRemoved -= this.ItemManagerOnItemRemoved;

            lock (itemsSyncRoot) {
                this.itemsByLocalPath = null;
                this.itemPaths = null;
            }
        }

        /// <summary>
        /// Extension point for subclasses. The change handler calls it outside the lock with the
        /// item's new local path; the base version does nothing.
        /// </summary>
        protected virtual void OnShellItemInfoChanged(LocalPath currentItemLocalPath) {}

        /// <summary>
        /// Precedence: ignored, policy mismatch or unsupported path gives Ignore; neither synced
        /// nor needing sync gives Normal; needing sync, or a folder with a descendant needing sync,
        /// gives Syncing; otherwise Synced. A synced folder with one child still pending therefore
        /// shows Syncing.
        /// </summary>
        private static ShellItemSyncIconType GetItemSyncIconType(ItemDto item) {
            // Is ignored? ---------------------
            if (item.IsIgnored || !item.DoesMatchPolicy || item.HasUnsupportedServerPath) {
                return ShellItemSyncIconType.Ignore;
            }

            // Is item synced? ---------------------
            if (!item.IsSynced && !item.NeedsSync) {
                return ShellItemSyncIconType.Normal;
            }

            // Syncing icon for files and folders with descendants being synced
            return item.NeedsSync || item is FolderDto && ((FolderDto)item).DoesAnyDescendantNeedSync ? ShellItemSyncIconType.Syncing : ShellItemSyncIconType.Synced;
        }

        /// <summary>
        /// Returns null while the index is not built; the callers treat a null result as an
        /// untracked path.
        /// </summary>
        private ItemDto FindItem(LocalPath localPath) {
            lock (this.itemsSyncRoot) {
                return this.itemsByLocalPath == null ? null : this.itemsByLocalPath.GetValueOrDefault(localPath);
            }
        }

        /// <summary>
        /// Actions are filled only when the server version is Created and the item is not ignored,
        /// out of policy or on an unsupported path; otherwise the fresh ItemActions is returned as
        /// constructed. Switch.OnType dispatches on the runtime type, folder or file.
        /// </summary>
        private ItemActions GetAvailableActions(ItemDto item)
        {
            ItemActions actions = new ItemActions();

            if (item.ServerVersionBase.State == ItemVersionState.Created && !item.IsIgnored && item.DoesMatchPolicy && !item.HasUnsupportedServerPath)
            {
                Switch.OnType(item)
                    .Case<FolderDto>(folder => SetFolderAction(folder, actions))
                    .Case<FileDto>(file => SetFileActions(file, actions));
            }
            return actions;
        }

        /// <summary>
        /// Versions and comments are always offered. For a locked file, unlock goes to the lock
        /// holder or full control and owner, and a Modify user who cannot unlock may request it.
        /// For example, a file locked by someone else with a Modify user gives CanRequestUnlock. An
        /// unlocked file can be locked at Modify or higher.
        /// </summary>
        private void SetFileActions(FileDto file, ItemActions actions) {
            actions.CanShowVersions = true;

            actions.CanShowComments = true;

            if (file.ServerLock != null) {
                actions.CanUnlock = file.IsServerVersionLockedByCurrentUser || file.PermissionLevel.IsFullControlOrOwner();
                actions.CanRequestUnlock = !actions.CanUnlock && file.PermissionLevel == PermissionLevel.Modify;
            } else {
                actions.CanLock = file.PermissionLevel.IsModifyOrHigher();
            }

            if (this.configurationManager.CurrentUserType != ContactType.External && file.PermissionLevel.IsFullControlOrOwner()) {
                actions.CanShareExternally = true;
            }
        }

        /// <summary>
        /// Every folder can open its item page. External users can at most leave a share they were
        /// given. For internal users the three share branches are exclusive: owner of an internal
        /// share, recipient of one, or full control on a non-top-level folder.
        /// </summary>
        private void SetFolderAction(FolderDto folder, ItemActions actions) {
            actions.CanOpenItemPage = true;

            if (this.configurationManager.CurrentUserType == ContactType.External) {
                if (folder.IsSharedWithCurrentUser) {
                    actions.CanLeaveInternalShare = true;
                }
                return;
            }

            if (folder.IsOwnedAndSharedInternallyByCurrentUser) {
                actions.CanManageInternalShare = true;
                actions.CanStopInternalSharing = true;
            } else if (folder.IsSharedWithCurrentUser) {
                actions.CanLeaveInternalShare = true;
                if (folder.PermissionLevel == PermissionLevel.FullControl) {
                    actions.CanManageInternalShare = true;
                }
            } else if (folder.PermissionLevel.IsFullControlOrOwner() && !folder.PathMapping.ServerPath.IsTopLevelFolder) {
                actions.CanShareInternally = true;
            }

            // External sharing needs an internal user with full control or ownership, and
            // top-level folders are excluded just as they are for internal sharing.
            if (this.configurationManager.CurrentUserType != ContactType.External && folder.PermissionLevel.IsFullControlOrOwner() && !folder.PathMapping.ServerPath.IsTopLevelFolder) {
                actions.CanShareExternally = true;
            }
        }

        /// <summary>
        /// Share icons are set only for folders whose server version is Created. The owner of an
        /// internal share gets OwnSharedFolder. A recipient gets SharedFolderSharedWithMe at
        /// ReadOnly and OwnSharedFolder at any higher level. Other folders keep the default share
        /// icon.
        /// </summary>
        private ShellItemInfo GetShellItemInfo(ItemDto item) {
            // Init
            ShellItemInfo shellItemInfo = new ShellItemInfo {
                SyncIconType = GetItemSyncIconType(item),
                ServerLockInfo = this.GetServerLockInfo(item),
                PermissionLevel = item.PermissionLevel,
                IsIgnored = item.IsIgnored || !item.DoesMatchPolicy || item.HasUnsupportedServerPath
            };

            // Share state as it's supposed on server ---------------------
            if (item.ServerVersionBase.State == ItemVersionState.Created && item is FolderDto)
            {
                if (item.IsOwnedAndSharedInternallyByCurrentUser)
                {
                    // If the current user is the owner, that means a share has been setup on the server
                    shellItemInfo.ShareIconType = ShellItemShareIconType.OwnSharedFolder;
                }
                else if (item.IsSharedWithCurrentUser)
                {
                    // If the user isn't the owner, we need the permission level to set the correct icon
                    shellItemInfo.ShareIconType = item.PermissionLevel == PermissionLevel.ReadOnly ? ShellItemShareIconType.SharedFolderSharedWithMe : ShellItemShareIconType.OwnSharedFolder;
                }
            }

            // Available actions
            shellItemInfo.AvailableActions = this.GetAvailableActions(item);

            return shellItemInfo;
        }

        /// <summary>
        /// Folders and unlocked files return null, so the lock info is present only for locked
        /// files.
        /// </summary>
        private ServerFileLockInfo GetServerLockInfo(ItemDto item) {
            FileDto file = item as FileDto;
            if (file == null || file.ServerLock == null) {
                return null;
            }

            // Get the server lock info
            return new ServerFileLockInfo {
                LockDate = file.ServerLock.LockDate,
                IsLockedByCurrentUser = file.IsServerVersionLockedByCurrentUser,
                LockerDisplayName = file.ServerLock.LockerDisplayName
            };
        }

        /// <summary>
        /// Keeps both indexes in step with one changed item, then compares the new shell info with
        /// the info of whatever was stored at the path before, and notifies on a difference.
        /// </summary>
        private void ItemManagerOnItemChanged(object sender, ItemChangedEventArgs itemChangedEventArgs) {
            ItemDto item = itemChangedEventArgs.Item;
            LocalPath newLocalPath = item.PathMapping.LocalPath;
            ShellItemInfo itemShellInfo = null;

            lock (this.itemsSyncRoot) {
                // Is there a previous local path for this item?
                LocalPath previousLocalPath = this.itemPaths.GetValueOrDefault(item.ID);
                // Handles a move or rename. For an item moved from path X to Y, the X entry is
                // dropped here and Y is stored below.
                if (previousLocalPath != null && previousLocalPath != newLocalPath) {
                    // Unregister it ---------------------
                    this.itemsByLocalPath.Remove(previousLocalPath);
                }

                // Item doesn't exists anymore? ---------------------
                if (newLocalPath == null) {
                    // Unregister it ---------------------
                    this.itemPaths.Remove(item.ID);
                    // Don't need to notify a change
                    return;
                }

                // No local version? ---------------------
                if (item.LocalVersionBase.State != ItemVersionState.Created) {
                    // Unregister it ---------------------
                    this.itemPaths.Remove(item.ID);
                    // An item whose local version is no longer Created is dropped from both
                    // indexes, and no change is reported.
                    this.itemsByLocalPath.Remove(newLocalPath);
                    // Don't need to notify a change
                    return;
                }

                // Track this item ---------------------
                // Keep the info for the shell, if this item has changed interacting with the shell, or is going to be replaced
                ItemDto previousItemForSameLocalPath = this.itemsByLocalPath.GetValueOrDefault(newLocalPath);
                // Captures the info of the item previously at this path, often an older snapshot
                // of the same item, so the comparison after the lock can spot a visible change; it
                // stays null when nothing was stored.
                if (previousItemForSameLocalPath != null) {
                    itemShellInfo = this.GetShellItemInfo(previousItemForSameLocalPath);
                }
                // Store this item from now on
                this.itemsByLocalPath[newLocalPath] = item;
                // Both indexes are updated together so the reverse lookup always points at the
                // path holding the item.
                this.itemPaths[item.ID] = newLocalPath;
            }// The item tracking dictionaries are updated at this point

            // Something will change the way the shell acts with this item or the folder containing it?
            if (this.GetShellItemInfo(item) != itemShellInfo) {
                // The new item's info is built and compared outside the lock, and the hook is also
                // called outside it, with the new path.
                this.OnShellItemInfoChanged(newLocalPath);
            }
        }

        /// <summary>
        /// Uses the removed item's ID to find its stored path and drops both entries. Unknown IDs
        /// are ignored, and no shell change is reported.
        /// </summary>
        private void ItemManagerOnItemRemoved(object sender, ItemRemovedEventArgs itemRemovedEventArgs) {
            lock (this.itemsSyncRoot) {
                Guid itemId = itemRemovedEventArgs.ItemDto.ID;
                LocalPath localPath;
                if (this.itemPaths.TryGetValue(itemId, out localPath)) {
                    this.itemsByLocalPath.Remove(localPath);
                    this.itemPaths.Remove(itemId);
                }
            }
        }
    }
}
