using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalItem : IItem
    {
        IEnumerable<IInternalItemVersion> InternalVersions { get; }
        bool AreAllVersionsMapped { get; }

        IInternalFolder ParentFolder { get; }

        Mapping ContainingMapping { get; }
        IInternalFolder ContainingMappingFolder { get; }
        FileSpace ContainingFileSpace { get; }
        ServerPath EffectiveServerPath { get; }

        bool HasNameConflict { get; set; }
        bool DoesAnyAncestorHaveNameConflict { get; set; }

        bool HasUnicodeEquivalentNameConflict { get; set; }
        bool DoesAnyAncestorHaveUnicodeEquivalentNameConflict { get; set; }

        bool HasAlternateNameConflict { get; set; }
        bool DoesAnyAncestorHaveAlternateNameConflict { get; set; }

        bool IsIgnored { get; set; }
        bool IsDirty { get; }
        bool IsItemStatusNotificationNeeded { get; }
        bool IsSyncExplicitlyDisabled { get; }

        bool ArePermissionsDirty { get; }

        bool ShouldRecalculateState { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether any ancestor of the item represents an item in process.
        /// </summary>
        bool IsAnyAncestorInProcess { get; set; }

        /// <summary>
        /// Gets or sets the current state of the item (synced, uploadable, downloadable, etc).
        /// </summary>
        ItemState State { get; set; }

        ItemState LastSavedState { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item needs to do the sync (upload, download, rename, etc.).
        /// </summary>
        bool NeedsSync { get; set; }
        /// <summary>
        /// Gets a value indicating whether the item has at least one activity (uploading, downloading, etc.) in progress.
        /// </summary>
        bool HasRunningActivities { get; }

        bool UnsyncInProcess { get; set; }

        bool IsFollowed { get; set; }
        bool HasIsFollowedTag { get; }
        bool HasAncestorLinkedFolderBeingUnlinked { get; set; }

        /// <summary>
        /// Gets the state of the server version of the item (not mapped, exists, does not exist).
        /// </summary>
        ItemVersionState ServerVersionState { get; }
        /// <summary>
        /// Gets the state of the local version of the item (not mapped, exists, does not exist).
        /// </summary>
        ItemVersionState LocalVersionState { get; }

        /// <summary>
        /// Gets or sets deletable state of the server version of the item. 
        /// Indicates whether the server version of the item can be deleted, or there are reasons why deleting is not possible 
        /// (it can have children, have a local version protected, etc.)
        /// </summary>
        ItemVersionDeletableState ServerVersionDeletableState { get; set; }
        /// <summary>
        /// Gets or sets deletable state of the local version of the item. 
        /// Indicates whether the local version of the item can be deleted, or there are reasons why deleting is not possible 
        /// (it can have children, be a name conflict, etc.).
        /// </summary>
        ItemVersionDeletableState LocalVersionDeletableState { get; set; }

        VersionProtectedFromDeletion VersionProtectedFromDeletion { get; }
        bool CanReCreateDeletedServerVersion { get; }

        bool WasSynced { get; set; }

        bool HasUnconfirmedServerRevision { get; }
        bool HasMappingToBeRemoved { get; }

        IInternalItem PendingMoveFrom { get; set; }
        IInternalItem PendingMoveTo { get; set; }
        bool IsPendingServerDeletion { get; }

        IInternalItemVersion InternalGetVersion(ItemVersionType versionType);

        bool IsAnyVersionInState(ItemVersionState versionState);
        bool AreAllVersionsInState(ItemVersionState versionState);

        void SetVersionMetadata(ItemVersionType versionType, FileSystemEntryMetadata newMetadata);
        void MarkVersionAsNonexistent(ItemVersionType versionType);
        void MarkNotMappedLocalVersionAsNonexistent();
        void MarkVersionAsNotMapped(ItemVersionType versionType);

        void Rename(PathMapping newPathMapping);

        void SetPermission(Permission permission);
        void InternalAddPermission(Permission permission);
        void RemovePermission(Sync.Common.Entities.Identities.Identity identity);
        void ReplacePermissions(IEnumerable<Permission> permissions);

        ItemVersionDeletableState GetVersionDeletableState(ItemVersionType versionType);

        void MarkDirty();
        void MarkItemNeedsToNotifyStatus();
        void ResetDirty();
        void ResetItemStatusNotificationNeeded();
        void ResetPermissionsDirty();

        void MarkForRecalculation();
        void MarkItemAndAncestorsForRecalculation();
        void MarkItemAndDescendantsAndAncestorsForRecalculation();

        bool CanStartActivity(ItemActivityStartInfo startInfo);
        void StartActivity(ItemActivityStartInfo startInfo);
        bool TryStartActivity(ItemActivityStartInfo startInfo);
        void CompleteActivity(ItemActivityCompletionInfo completionInfo);
        void CompleteRecalculation();
        bool CanStartActivityOfType(ItemActivityType activityType);
        void ForceCompleteAllActivities();

        IEnumerable<IInternalFolder> GetAncestors(TraversalDirection direction);
        IEnumerable<IInternalFolder> GetAncestors(TraversalDirection direction, Predicate<IInternalFolder> takeWhilePredicate);
        IEnumerable<IInternalItem> GetItemWithAncestors(TraversalDirection direction);

        void LoadFromDto(ItemDto itemDto);
        ItemDto ConvertToDto();

        void SetVersionProtectedFromDeletionWithNotify(VersionProtectedFromDeletion itemVersionProtectedFromDeletion);
        void SetRemovalState(bool shouldBeRemoved);
        void UpdatePathMapping(PathMapping pathMapping);
        void CompleteInitialize();
    }
}
