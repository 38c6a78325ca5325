/*
 * Models one synced file as an item with a server FileVersion and a local FileVersion. It also
 * keeps the sync bookkeeping for the file: the hash both sides last agreed on, a server lock, a
 * pending version conflict and deletion-protection flags. Most setters compare with the current
 * value first. On a real change they report old and new values to the parent folder through
 * ChildPropertyChanged, and some also mark the item dirty or queue recalculation. LoadFromDto
 * writes the hash and lock fields directly, so restoring an item raises none of those
 * notifications. ShouldTransfer and the overrides turn the item's state into upload, download and
 * pending-deletion decisions.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Services;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class File : Item<FileMetadata, IInternalFileVersion>, IInternalFile
    {
        /// <summary>
        /// Null while there is no conflict; otherwise it holds the local hash seen when the
        /// conflict began.
        /// </summary>
        private VersionConflict versionConflict;
        private VersionProtectedFromDeletion versionProtectedFromDeletion;
        /// <summary>
        /// Null means the file has not been synced, since WasSynced is derived from this field.
        /// </summary>
        private FileHash lastSyncedVersionHash;
        private ServerFileLock serverLock;
        private ItemVersionDeletableState serverVersionDeletableState;
        private ItemVersionDeletableState localVersionDeletableState;

        /// <summary>
        /// A fresh server and local FileVersion are created here and handed to the base item to
        /// own.
        /// </summary>
        public File(Guid id, PathMapping pathMapping, bool hasUnsupportedServerPath, GuidIdentity currentUserID, IInternalFolder parentFolder, FileSpace containingFileSpace, ItemStateProvider itemStateProvider)
            : base(id, pathMapping, hasUnsupportedServerPath, new FileVersion(ItemVersionType.Server), new FileVersion(ItemVersionType.Local), currentUserID, parentFolder, containingFileSpace, itemStateProvider)
        {
        }

        public FileHash LastSyncedVersionHash
        {
            get
            {
                return lastSyncedVersionHash;
            }
            // Assignments go through OnLastSyncedVersionHashChanged, so WasSynced and the
            // pending-deletion flag are refreshed on every assignment.
            internal set
            {
                lastSyncedVersionHash = value;
                this.OnLastSyncedVersionHashChanged();
            }
        }
        public ServerFileLock ServerLock
        {
            get { return serverLock; }
            set
            {
                // Assigning the current lock again returns early, so it neither marks the item
                // dirty nor queues recalculation.
                if (serverLock == value) return;

                // A lock can only be attached while the server version exists, but clearing it to
                // null is allowed in any state.
                if (value != null && ServerVersion.State != ItemVersionState.Exists)
                {
                    throw new ItemException("Server version does not exist.", this);
                }

                // The derived flag is captured before assignment so the parent is told only when
                // it flips; for example, replacing the current user's lock with another user's
                // lock changes it from false to true.
                var oldIsServerVersionLockedByAnotherUser = IsServerVersionLockedByAnotherUser;
                serverLock = value;
                if (oldIsServerVersionLockedByAnotherUser != IsServerVersionLockedByAnotherUser)
                {
                    ParentFolder.ChildPropertyChanged(this, "IsServerVersionLockedByAnotherUser", new ValueChange<bool>(oldIsServerVersionLockedByAnotherUser, IsServerVersionLockedByAnotherUser));
                }

                // Dirty marking and recalculation happen on every real lock change, even when the
                // other-user flag stays the same.
                this.MarkDirty();
                this.MarkItemAndAncestorsForRecalculation();
            }
        }

        public bool IsServerVersionLocked { get { return ServerLock != null; } }
        public bool IsServerVersionLockedByCurrentUser
        {
            get { return ServerLock != null && ServerLock.LockerIdentity == CurrentUserID; }
        }
        public bool IsServerVersionLockedByAnotherUser
        {
            get
            {
                return IsServerVersionLocked && !IsServerVersionLockedByCurrentUser;
            }
        }
        public override bool WasSynced
        {
            get
            {
                return LastSyncedVersionHash != null;
            }
            protected set
            {
                // True stores the local hash as last synced and false clears it;
                // OnWasSyncedChanged is then raised even if the hash did not change.
                this.ApplyHashAsLastSyncedOrFlushIt(value);
                this.OnWasSyncedChanged();
            }
        }
        public override VersionProtectedFromDeletion VersionProtectedFromDeletion
        {
            get { return versionProtectedFromDeletion; }
        }
        public override ItemVersionDeletableState ServerVersionDeletableState
        {
            get { return serverVersionDeletableState; }
            set
            {
                if (serverVersionDeletableState == value) return;

                var oldDeletableState = serverVersionDeletableState;
                serverVersionDeletableState = value;
                ParentFolder.ChildPropertyChanged(this, "ServerVersionDeletableState", new ValueChange<ItemVersionDeletableState>(oldDeletableState, serverVersionDeletableState));
            }
        }
        public override ItemVersionDeletableState LocalVersionDeletableState
        {
            get { return localVersionDeletableState; }
            set
            {
                if (localVersionDeletableState == value) return;

                var oldDeletableState = localVersionDeletableState;
                localVersionDeletableState = value;
                ParentFolder.ChildPropertyChanged(this, "LocalVersionDeletableState", new ValueChange<ItemVersionDeletableState>(oldDeletableState, localVersionDeletableState));
            }
        }

        /// <summary>
        /// Explicit interface members forward to the public properties, so their side effects apply
        /// through either path.
        /// </summary>
        FileHash IInternalFile.LastSyncedVersionHash { get { return this.LastSyncedVersionHash; } set { this.LastSyncedVersionHash = value; } }
        bool IInternalItem.WasSynced { get { return this.WasSynced; } set { this.WasSynced = value; } }

        IFileVersion IItem<FileMetadata, IFileVersion>.ServerVersion { get { return ServerVersion; } }
        IFileVersion IItem<FileMetadata, IFileVersion>.LocalVersion { get { return LocalVersion; } }


        /// <summary>
        /// A new conflict is created only when none exists or the local hash has changed since the
        /// last one, so repeated calls with the same hash keep the existing conflict and its
        /// resolution.
        /// </summary>
        public void InitiateVersionConflict()
        {
            if (versionConflict == null || versionConflict.LocalFileHash != LocalVersion.Metadata.Hash)
            {
                versionConflict = new VersionConflict(LocalVersion.Metadata.Hash);
            }
        }
        /// <summary>
        /// An unresolved conflict stays in place; only a resolved one is dropped.
        /// </summary>
        public void TryResolveVersionConflict()
        {
            if (versionConflict != null && versionConflict.IsResolved)
            {
                versionConflict = null;
            }
        }

        /// <summary>
        /// Resolving records the conflict hash and marks the item dirty but keeps the conflict;
        /// TryResolveVersionConflict is what clears it afterwards.
        /// </summary>
        public void ResolveVersionConflict(FileHash conflictFileHash)
        {
            Guard.NotNull(conflictFileHash, "conflictFileHash");
            if (versionConflict == null)
            {
                throw new ItemException("There is no version conflict to resolve.", this);
            }

            versionConflict.Resolve(conflictFileHash);
            this.MarkDirty();
        }

        public override void LoadFromDto(ItemDto itemDto)
        {
            // The cast throws if the caller passes a DTO that is not a FileDto.
            var fileDto = (FileDto)itemDto;

            base.LoadFromDto(fileDto);

            ServerVersion.LoadFromDto(fileDto.ServerVersion);
            LocalVersion.LoadFromDto(fileDto.LocalVersion);

            // Fields are assigned directly rather than through their setters, so loading raises no
            // parent notifications and no dirty marks.
            lastSyncedVersionHash = fileDto.LastSyncedVersionHash;
            serverLock = fileDto.ServerLock;
        }

        public override ItemDto ConvertToDto()
        {
            // The derived IsServerVersionLockedByCurrentUser flag is stored too, so readers of the
            // DTO do not need the current user ID.
            var fileDto = new FileDto
            {
                ServerVersion = ServerVersion.ConvertToDto(),
                LocalVersion = LocalVersion.ConvertToDto(),
                LastSyncedVersionHash = LastSyncedVersionHash,
                ServerLock = ServerLock,
                IsServerVersionLockedByCurrentUser = IsServerVersionLockedByCurrentUser,
                State = State,
                IsSyncEnabled = IsSyncEnabled
            };

            CopyToDto(fileDto);

            return fileDto;
        }

        public override void SetVersionProtectedFromDeletionWithNotify(VersionProtectedFromDeletion itemVersionProtectedFromDeletion)
        {
            if (versionProtectedFromDeletion == itemVersionProtectedFromDeletion)
            {
                return;
            }

            var oldItemVersionProtectedFromDeletion = versionProtectedFromDeletion;
            versionProtectedFromDeletion = itemVersionProtectedFromDeletion;
            ParentFolder.ChildPropertyChanged(this, "VersionProtectedFromDeletion",
                new ValueChange<VersionProtectedFromDeletion>(oldItemVersionProtectedFromDeletion, versionProtectedFromDeletion));
            // Recalculated here because CalculateCanReCreateDeletedServerVersion reads the
            // protection flags that were just changed.
            this.UpdateCanReCreateDeletedServerVersion();
        }

        /// <summary>
        /// Estimates/guesses whether File should be transferred with given set of known/available data
        /// </summary>
        /// <param name="sourceVersionType"> source version type which should transfer to target version </param>
        /// <param name="estimate"> for check whether the file requires transfering from source version to target version in case source version is in outdated state </param>
        public bool ShouldTransfer(ItemVersionType sourceVersionType, bool estimate = false)
        {
            // With Local as the source and estimate false, only ShouldUpload returns true; with
            // estimate true, UploadNeeded also returns true. Every other source type is handled as
            // the server side with the download states.
            if (sourceVersionType == ItemVersionType.Local)
            {
                if (!estimate)
                {
                    return State == ItemState.ShouldUpload;
                }

                return State == ItemState.UploadNeeded
                       || State == ItemState.ShouldUpload;
            }
            else
            {
                if (!estimate)
                {
                    return State == ItemState.ShouldDownload;
                }

                return State == ItemState.DownloadNeeded
                       || State == ItemState.ShouldDownload;
            }
        }

        public IFileVersion GetVersion(ItemVersionType versionType)
        {
            return InternalGetVersion(versionType);
        }

        public override string ToString()
        {
            return string.Format("{0}, LastSyncedVersionHash: {1}, ServerLock: {2}", base.ToString(), FileHash.GetString(LastSyncedVersionHash), this.ServerLock);
        }

        protected override void InternalCompleteInitialize()
        {
            UpdateIsFollowed();
            base.InternalCompleteInitialize();
        }

        /// <summary>
        /// Requires the Local flag in the protection value as well as a policy match.
        /// </summary>
        protected override bool CalculateCanReCreateDeletedServerVersion()
        {
            return VersionProtectedFromDeletion.HasFlag(VersionProtectedFromDeletion.Local)
                && DoesMatchPolicy;
        }

        protected override void AfterVersionMarkedAsNonexistent(ItemVersionType versionType)
        {
            base.AfterVersionMarkedAsNonexistent(versionType);

            // When the server version disappears, the lock is cleared through its setter, which
            // notifies the parent if the other-user flag flips.
            if (versionType == ItemVersionType.Server)
            {
                ServerLock = null;
            }
        }

        /// <summary>
        /// Adds the file-specific activities to whatever the base item already supports.
        /// </summary>
        protected override bool SupportsActivity(ItemActivityType activityType)
        {
            return
                base.SupportsActivity(activityType) ||
                activityType.IsOneOf(ItemActivityType.Upload, ItemActivityType.Download, 
                                     ItemActivityType.ComputeLocalFileHash, ItemActivityType.ResolveVersionConflict,
                                     ItemActivityType.FixLocalPath, ItemActivityType.MoveOnServer,
                                     ItemActivityType.MoveLocally);
        }
        protected override bool CalculateIsPendingServerDeletion()
        {
            // If the server content changed after the last sync, the two hashes differ and the
            // file is not counted as pending server deletion.
            return base.CalculateIsPendingServerDeletion()
                   && ServerVersion.Metadata.Hash == LastSyncedVersionHash;
        }

        private void OnLastSyncedVersionHashChanged()
        {
            this.OnWasSyncedChanged();
            // Pending deletion is refreshed here because CalculateIsPendingServerDeletion compares
            // against the last synced hash.
            this.UpdateIsPendingServerDeletion();
        }
        private void ApplyHashAsLastSyncedOrFlushIt(bool wasSynced)
        {
            if (wasSynced)
            {
                // a file (or at least its hash) got synced
                Guard.Assert(LocalVersion.Metadata.Hash == ServerVersion.Metadata.Hash, "LocalVersion.Metadata.Hash == ServerVersion.Metadata.Hash");
            }

            var newLastSyncedVersionHash = wasSynced ? LocalVersion.Metadata.Hash : null;

            if (LastSyncedVersionHash != newLastSyncedVersionHash)
            {
                // The item is marked dirty before the property assignment, which then raises the
                // WasSynced and pending-deletion updates.
                this.MarkDirty();
                LastSyncedVersionHash = newLastSyncedVersionHash;
            }
        }
    }
}
