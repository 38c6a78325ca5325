/*
 * Declares the central item-store contract. It combines item lookup from IItemProvider with
 * mapping management and adds events for item, share, activity and sync-issue changes. It also
 * exposes mutators that record server and local version metadata, locks, permissions, moves,
 * links, shares, tags and selective-sync choices. Many of these mutators take a revision together
 * with a RevisionUpdateOption that defaults to UpdateRevision. Activities are started by methods
 * that return ItemDto snapshots and are completed later by item Guid.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items
{
    /// <summary>
    /// IMappingManager already extends IMappingProvider, so naming IMappingProvider again here adds
    /// no members.
    /// </summary>
    public interface IItemManager : IItemProvider, IMappingManager, IMappingProvider
    {
        event EventHandler<ItemChangedEventArgs> ItemChanged;
        event EventHandler<ShareInvitationChangedEventArgs> ShareInvitationChanged;
        event EventHandler<ItemRemovedEventArgs> ItemRemoved;
        event EventHandler<ShareInvitationRemovedEventArgs> ShareInvitationRemoved;
        event EventHandler<ItemsForSyncingAddedEventArgs> ItemsForSyncingAdded;
        event EventHandler<ActivityStartedEventArgs> ActivityStarted;
        event EventHandler<ActivityCompletedEventArgs> ActivityCompleted;
        event EventHandler<AggregationFinishedEventArgs> AggregationFinished;
        event EventHandler<SyncIssuesReportedEventArgs> SyncIssueReported;

        long LastChangeSequenceNumber { get; }
        bool IsSyncNeeded { get; }
        LocalRevision GetLocalRevision();

        /// <summary>
        /// Returns an IDisposable, so a caller can hold the lock of the chosen LockMode for the
        /// span of a using block.
        /// </summary>
        IDisposable AcquireLock(LockMode lockMode);
        /// <summary>
        /// IServerFolderUpdater and IServerSyncFolderUpdater are IDisposable, so a using block can
        /// bound a server update session; the local updater is typed only as
        /// IFolderUpdater&lt;LocalPath&gt;.
        /// </summary>
        IFolderUpdater<LocalPath> BeginUpdateLocalFolder(LocalPath topFolderPath, FolderMetadata topFolderMetadata, LocalRevision originalRevision);
        IServerSyncFolderUpdater BeginUpdateCurrentUserServerFileSpace(long revision, FolderUpdateDepth depth);
        IServerFolderUpdater BeginUpdateServerLinkedFolder(ServerPath path, GuidIdentity userIdentity, long linkedFolderRevision, FolderUpdateDepth depth);

        /// <summary>
        /// lastEventDate may be null; revisionUpdateOption defaults to UpdateRevision, which shares
        /// its value with the Default and Required aliases, while PreserveRevision is the only
        /// other distinct value.
        /// </summary>
        void SetServerVersionMetadata(ServerPath path, ServerPath fileSpacePath, FileSystemEntryMetadata metadata, 
            DateTime? lastEventDate, GuidIdentity userIdentity, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        /// <summary>
        /// userIdentity is optional here and defaults to null, whereas SetServerVersionMetadata
        /// requires it.
        /// </summary>
        void MarkServerVersionAsNonexistent(ServerItemKey itemKey, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision,
            GuidIdentity userIdentity = null);

        /// <summary>
        /// Setting takes the whole ServerFileLock, while removal needs only the path and the
        /// file-space path.
        /// </summary>
        void SetServerFileLock(ServerFileLock fileLock, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void RemoveServerFileLock(ServerPath path, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);

        void SetPermission(ServerItemKey itemKey, Permission permission, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        /// <summary>
        /// Removal is keyed by Identity rather than by a Permission value.
        /// </summary>
        void RemovePermission(ServerItemKey itemKey, Identity identity, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);

        /// <summary>
        /// Unlike the neighbouring server mutators, this method takes no RevisionUpdateOption.
        /// </summary>
        void SetServerFileSpaceRevision(ServerPath path, long revision);

        /// <summary>
        /// Local-side mutators take a LocalRevision originalRevision in place of the long revision
        /// used on the server side.
        /// </summary>
        void SetLocalVersionMetadata(LocalPath path, FileSystemEntryMetadata metadata, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void MarkLocalVersionAsNonexistent(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        /// <summary>
        /// These two take a ServerItemKey, while the other local mutators take a LocalItemKey; the
        /// InSubtree variant has the same signature as the single-item one.
        /// </summary>
        void MarkNotMappedLocalVersionAsNonexistent(ServerItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void MarkNotMappedLocalVersionAsNonexistentInSubtree(ServerItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void MarkLocalVersionAsNotMapped(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void UnmapItemLocally(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);

        /// <summary>
        /// A server move also needs the file-space path; a local move needs only the old and new
        /// local paths.
        /// </summary>
        void NotifyAboutServerMove(ServerPath oldPath, ServerPath newPath, ServerPath fileSpacePath, long revision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void NotifyAboutLocalMove(LocalPath oldPath, LocalPath newPath, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        void BreakPendingMovesInSubTree(LocalItemKey itemKey, LocalRevision originalRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);

        /// <summary>
        /// T must be a reference type that implements IItem; the action is invoked with items of
        /// that type.
        /// </summary>
        void ForEachItem<T>(IItemQueryWithOptions<T> query, Action<T> action) where T : class, IItem;

        /// <summary>
        /// The key overload returns a single ItemDto and the other overloads return arrays; the
        /// state overloads take a maxItemCount, and the last one also takes a key selector over T
        /// for ordering.
        /// </summary>
        ItemDto StartActivity<TPath>(ItemKeyBase<TPath> itemKey, ItemActivityStartInfo startInfo) where TPath : Path;
        ItemDto[] StartActivity<T>(IItemQueryWithOptions<T> query, ItemActivityStartInfo startInfo) where T : class, IItem;
        ItemDto[] StartActivity<T>(ItemState itemState, int maxItemCount, ItemActivityStartInfo startInfo) where T : class, IItem;
        ItemDto[] StartActivity<T, TKey>(ItemState itemState, int maxItemCount, ItemActivityStartInfo startInfo, Func<T, TKey> ordering) where T : class, IItem;

        /// <summary>
        /// Accepts either one item ID or a sequence of IDs, so items returned together by an
        /// array-returning StartActivity can be completed in one call.
        /// </summary>
        void CompleteActivity(Guid itemID, ItemActivityCompletionInfo completionInfo);
        void CompleteActivity(IEnumerable<Guid> itemIDs, ItemActivityCompletionInfo completionInfo);
        
        /// <summary>
        /// The count and local-delete methods take a maxItems limit; StartServerDeleteActivity does
        /// not.
        /// </summary>
        int GetPendingDeleteCount(ItemActivityStartInfo startInfo, int maxItems);
        ItemDto[] StartServerDeleteActivity(ItemActivityStartInfo startInfo);
        ItemDto[] StartLocalDeleteActivity(ItemActivityStartInfo startInfo, int maxItems);

        /// <summary>
        /// Both startTime and retryDelay are TimeSpan values, not DateTime values.
        /// </summary>
        ItemDto StartResolveNameConflictActivity(TimeSpan startTime, TimeSpan retryDelay);

        bool IsPathAvailable(LocalPath path);
        LocalPath GetNextAvailablePath(LocalPath initialPath, FileSystemEntryType entryType);

        /// <summary>
        /// The conflict methods all identify the item by its Guid.
        /// </summary>
        void ResolveVersionConflict(Guid itemID, FileHash conflictFileHash);
        bool ShouldResolveNameConflict(Guid itemID);
        void ResolveNameConflict(Guid itemID, string newName);
        bool HasUnicodeEquivalentNameConflict(Guid itemID);
        /// <summary>
        /// linkCreationDate may be null; revisionUpdateOption defaults to UpdateRevision.
        /// </summary>
        void LinkFolder(ServerPath path, ServerPath linkPath, DateTime? linkCreationDate, 
            long syncFolderRevision, bool isSyncedByDefault, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        /// <summary>
        /// Unlike LinkFolder and UnlinkFolder, this method gives revisionUpdateOption no default,
        /// so every caller must pass one.
        /// </summary>
        void UpdateLinkedFolder(ServerPath linkPath, ServerPath targetPath, long revision, RevisionUpdateOption revisionUpdateOption);
        void UnlinkFolder(ServerPath path, long syncFolderRevision, RevisionUpdateOption revisionUpdateOption = RevisionUpdateOption.UpdateRevision);
        /// <summary>
        /// Three overloads: one item identified by path and file-space path, a batch keyed by
        /// ServerItemKey, and a batch keyed by effective ServerPath.
        /// </summary>
        void ChangeSelectiveSyncSettings(ServerPath path, ServerPath fileSpacePath, SelectiveSyncState syncState);
        void ChangeSelectiveSyncSettings(Dictionary<ServerItemKey, SelectiveSyncState> itemsToChangeSync);
        void ChangeSelectiveSyncSettingsByEffectivePaths(Dictionary<ServerPath, SelectiveSyncState> itemsToChangeSync);

        /// <summary>
        /// Mapping and unmapping a linked folder take no revision.
        /// </summary>
        void MapLinkedFolder(ServerPath path, FolderMetadata metadata);
        void UnmapLinkedFolder(ServerPath path);

        /// <summary>
        /// Tag changes take a revision but no RevisionUpdateOption.
        /// </summary>
        void AddServerItemTag(ServerItemKey itemKey, long revision, string tagName);
        void RemoveServerItemTag(ServerItemKey itemKey, long revision, string tagName);

        /// <summary>
        /// Share changes require an explicit RevisionUpdateOption.
        /// </summary>
        void DeleteShare(ServerPath targetPath, long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption);
        void UpdateShare(ShareInvitation shareInvitation, long revision, ServerPath fileSpacePath, RevisionUpdateOption revisionUpdateOption);

        string[] GetAvailableForMappingFolders();

        bool HasAlternateNameConflict(Guid itemID);
    }

    /// <summary>
    /// Selected and Unselected are aliases that share the underlying values of Enabled and
    /// Disabled, so they compare equal to them; ToString on such a value may return either name.
    /// </summary>
    public enum SelectiveSyncState
    {
        Enabled,
        Disabled,

        // Other names the callers use
        Selected = Enabled,
        Unselected = Disabled
    }
}
