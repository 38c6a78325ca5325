/*
 * Lists the states an item can hold in the sync state machine as byte values 0 to 74, in
 * declaration order. ItemState attributes on the primary names attach per-state flags: whether the
 * state is final, needs sync, is an activity or transfer state, which versions are deletable or
 * protected, and a reported sync issue. Later names are aliases reusing a primary value, so the
 * engine, scheduler groups and progress reporting each use their own words for the same state.
 * States with no attribute, or an empty one, get whatever defaults the attribute defines.
 */
namespace Sync.Desktop.Core.Items.StateMachine
{
    using Impl.Entities;

    /// <summary>
    /// Values follow declaration order, so inserting a member shifts every later state and its
    /// aliases to new numbers; any value kept outside this enum would then name a different state.
    /// </summary>
    public enum ItemState : byte
    {
        /// <summary>
        /// Initial is 0, so a default ItemState field starts here; it carries no attribute.
        /// </summary>
        Initial,
        /// <summary>
        /// Both versions are marked CannotDelete, the only state to say so explicitly; nothing is
        /// protected and ShouldBeRemoved is false while sync is needed.
        /// </summary>
        [ItemState(NeedSync = true,
             LocalVersionDeletableState = ItemVersionDeletableState.CannotDelete,
             ServerVersionDeletableState = ItemVersionDeletableState.CannotDelete,
             ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.None, ShouldBeRemoved = false)]
        NotSynced,
        [ItemState(IsFinal = true)]NotMapped,
        /// <summary>
        /// Leaves both deletable states Undetermined, like ShouldPrepareMappedFolder;
        /// ResolveVersionConflictNeeded and ShouldResolveVersionConflict leave only the local one
        /// open.
        /// </summary>
        [ItemState(IsFinal = true, LocalVersionDeletableState = ItemVersionDeletableState.Undetermined,
             ServerVersionDeletableState = ItemVersionDeletableState.Undetermined)]
        Undetermined,
        NeedSync,
        [ItemState(IsFinal = true)]NameConflictResolveNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldResolveNameConflict,
        [ItemState(IsFinal = true)]UnicodeEquivalentNameConflictResolveNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldResolveServerUnicodeEquivalentNameConflict,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldResolveLocalUnicodeEquivalentNameConflict,
        /// <summary>
        /// Final yet not needing sync, like CannotResolveAlternateNameConflict, DoesNotNeedSync,
        /// Synced, ShouldBeRemoved and RemovalNeeded; WaitingForMoveConfirmation is the one final
        /// state setting NeedSync true.
        /// </summary>
        [ItemState(IsFinal = true, NeedSync = false)]
        CannotResolveUnicodeEquivalentNameConflict,
        [ItemState(IsFinal = true)]AlternateNameConflictResolveNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldResolveServerAlternateNameConflict,
        [ItemState(IsFinal = true, NeedSync = false)]
        CannotResolveAlternateNameConflict,
        [ItemState(IsFinal = true)]FixLocalPathNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldFixLocalPath,
        /// <summary>
        /// The only state setting UnsyncInProcess true; Synced and UnsyncedDoesNotNeedSync set it
        /// false explicitly.
        /// </summary>
        [ItemState(UnsyncInProcess = true)]
        SyncDisabled,
        [ItemState(IsFinal = true, IsActivityState = true, LocalVersionDeletableState = ItemVersionDeletableState.Undetermined)]
        ResolveVersionConflictNeeded,
        [ItemState(IsFinal = true, IsActivityState = true, LocalVersionDeletableState = ItemVersionDeletableState.Undetermined)]
        ShouldResolveVersionConflict,
        LocalChangeNeeded,
        [ItemState(IsFinal = true, IsActivityState = true, LocalVersionDeletableState = ItemVersionDeletableState.CanDelete)]
        ShouldDeleteLocally,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldCreateFolderLocally,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldCreateFolderOnServer,
        /// <summary>
        /// One of four transfer states, with ShouldUpload, DownloadNeeded and UploadNeeded; only
        /// the two Should states are also activity states.
        /// </summary>
        [ItemState(IsFinal = true, IsActivityState = true, IsTransferState = true)]
        ShouldDownload,
        ServerChangeNeeded,
        DeletionNeeded,
        [ItemState(IsFinal = true)]DeletionFromServerNeeded,
        /// <summary>
        /// Upload-side states such as this, UploadNeeded and CannotMakeServerChange protect the
        /// local version; download-side ones like LocalCreationNeeded and DownloadNeeded protect
        /// the server version.
        /// </summary>
        [ItemState(IsFinal = true, ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Local)]
        CreationOnServerNeeded,
        CreationNeeded,
        [ItemState(ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Local)]
        CannotMakeServerChange,
        [ItemState(IsFinal = true)]UnsyncedFolderShouldBeDeleted,
        [ItemState(IsFinal = true, IsActivityState = true)]
        UnmapShouldBeForced,
        [ItemState(IsFinal = true, NeedSync = false)]DoesNotNeedSync,
        [ItemState(IsFinal = true, IsActivityState = true, IsTransferState = true)]
        ShouldUpload,
        /// <summary>
        /// CanDelete here applies to the server version only, mirroring ShouldDeleteLocally, which
        /// frees the local one.
        /// </summary>
        [ItemState(IsFinal = true, IsActivityState = true, ServerVersionDeletableState = ItemVersionDeletableState.CanDelete)]
        ShouldDeleteFromServer,
        /// <summary>
        /// The only state with WasSynced true; it also turns off UnsyncInProcess and the
        /// linked-folder unlink notification that ShouldUnlink turns on.
        /// </summary>
        [ItemState(IsFinal = true, NeedSync = false, WasSynced = true, UnsyncInProcess = false, NotifyLinkedFolderShouldBeUnlinked = false)]
        Synced,
        /// <summary>
        /// The only state with ShouldBeRemoved true; it and RemovalNeeded both set WasSynced and
        /// NeedSync false.
        /// </summary>
        [ItemState(IsFinal = true, NeedSync = false, WasSynced = false, ShouldBeRemoved = true)]
        ShouldBeRemoved,
        /// <summary>
        /// Marks both versions deletable, unlike ShouldDeleteLocally or ShouldDeleteFromServer,
        /// which free one side each.
        /// </summary>
        [ItemState(IsFinal = true, NeedSync = false, WasSynced = false,
             LocalVersionDeletableState = ItemVersionDeletableState.CanDelete,
             ServerVersionDeletableState = ItemVersionDeletableState.CanDelete)]
        RemovalNeeded,
        [ItemState(IsFinal = true, NeedSync = true)]WaitingForMoveConfirmation,
        [ItemState(IsFinal = true, LocalVersionDeletableState = ItemVersionDeletableState.CanDelete)]
        WaitingForUnmap,
        [ItemState(IsFinal = true, ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Server)]
        LocalCreationNeeded,
        [ItemState(IsFinal = true)]LocalDeletionNeeded,
        [ItemState(IsFinal = true)]ServerFileDeletionNeeded,
        [ItemState(IsFinal = true, ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Server, IsTransferState = true)]
        DownloadNeeded,
        [ItemState(IsFinal = true, ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Local, IsTransferState = true)]
        UploadNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldMap,
        [ItemState(IsFinal = true, IsActivityState = true, NotifyLinkedFolderShouldBeUnlinked = true)]
        ShouldUnlink,
        [ItemState(IsFinal = true, IsActivityState = true, LocalVersionDeletableState = ItemVersionDeletableState.CanDelete)]
        ShouldUnmap,
        AllVersionsAreDifferent,
        [ItemState(IsFinal = true)]ShouldBeMarkedAsSynced,
        DeletionOfUnsyncedFileNeeded,    
        [ItemState(IsFinal = true, ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Local)]
        CannotBeDeletedForUnsync,            
        [ItemState(ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Server,
             LocalVersionDeletableState = ItemVersionDeletableState.CanDelete, UnsyncInProcess = false)]
        UnsyncedDoesNotNeedSync,
        [ItemState(ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.None)]
        CannotBeCreatedOnServer,
        [ItemState(IsFinal = true)]LinkedFolderDoesNotExistLocally,
        /// <summary>
        /// The only state protecting both versions, with the Both flag value 3.
        /// </summary>
        [ItemState(ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Both, LocalVersionDeletableState = ItemVersionDeletableState.CanDelete, WasSynced = false)]
        Ignored,        
       [ItemState(IsFinal = true, LocalVersionDeletableState = ItemVersionDeletableState.CanDelete)]
        LocalFileDeletionNeeded,        
        [ItemState(IsFinal = true)]UnmapNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldComputeLocalFileHash,
        [ItemState(IsFinal = true, IsActivityState = true, LocalVersionDeletableState = ItemVersionDeletableState.Undetermined, ServerVersionDeletableState = ItemVersionDeletableState.Undetermined)]
        ShouldPrepareMappedFolder,
        [ItemState(IsFinal = true, IsActivityState = true, ItemVersionProtectedFromDeletion = VersionProtectedFromDeletion.Local)]
        ShouldRemoveMapping,
        [ItemState(IsFinal = true)]ComputeLocalFileHashNeeded,
        [ItemState(IsFinal = true)]MappingRemovalNeeded,
        [ItemState(IsFinal = true)]MoveNeeded,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldMoveLocally,
        [ItemState(IsFinal = true, IsActivityState = true)]
        ShouldMoveOnServer,
        /// <summary>
        /// The only state naming a reported sync issue type, LocalContentProtected.
        /// </summary>
        [ItemState(ReportedSyncIssueType = Common.SyncIssues.SyncIssueTypes.LocalContentProtected)]CannotDeleteLocallyAsLocalContentProtected,
        /// <summary>
        /// A bare [ItemState] attaches the attribute with no properties set, as on
        /// UnsyncedItemShouldBeUnmappedLocally, ShouldEnableFolderSync and
        /// ShouldDisableFolderOnlySync; Initial, NeedSync and a few others carry no attribute at
        /// all.
        /// </summary>
        [ItemState]
        PartiallySyncedFolderShouldBeMapped,
        [ItemState(IsFinal = true)]UnsyncedItemNeedToBeUnmappedLocally,
        [ItemState]UnsyncedItemShouldBeUnmappedLocally,
        [ItemState]ShouldEnableFolderSync,
        [ItemState]ShouldDisableFolderOnlySync,
        [ItemState(IsFinal = true)]
        PartiallySyncedFolderShouldBeCreated,
        [ItemState(IsFinal = true)]UnsyncedFilesWithProtectedLocalVersionNeedToBeMovedOut,
        [ItemState(IsFinal = true, IsActivityState = true)]
        UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut,

        // The engine's names for the states above: each names the state whose activity its rule, task or
        // scheduler group handles, so that an item put in a state by the state machine reaches that rule.
        TransferringToServer = ShouldUpload,
        /// <summary>
        /// Each engine name shares its target's value, so ToString on a state may give any of its
        /// names, and an alias field carries no ItemState attribute, so a reflection lookup through
        /// an alias's field finds none.
        /// </summary>
        TransferringFolderToServer = ShouldCreateFolderOnServer,
        TransferringMoveToServer = ShouldMoveOnServer,
        /// <summary>
        /// TransferringToServerRecycleBin and AcknowledgingRemoteDeletion both equal
        /// ShouldDeleteFromServer (34), so they cannot be told apart and cannot both be case labels
        /// in one switch.
        /// </summary>
        TransferringToServerRecycleBin = ShouldDeleteFromServer,
        TransferringUnlinkFolderToServer = ShouldUnlink,
        ResolveServerUnicodeEquivalentNameConflictScanned = ShouldResolveServerUnicodeEquivalentNameConflict,
        ResolveServerAlternateNameConflictScanned = ShouldResolveServerAlternateNameConflict,
        DownloadQueued = ShouldDownload,
        CreateOnClientQueued = ShouldCreateFolderLocally,
        /// <summary>
        /// Same value as DeletingLocal below; both are ShouldDeleteLocally, value 20.
        /// </summary>
        TransferringToLocalRecycleBin = ShouldDeleteLocally,
        OperationForcedUnmapFolder = UnmapShouldBeForced,
        /// <summary>
        /// Equal to ResolvingNameConflict below, value 6.
        /// </summary>
        OperationResolvingNameConflict = ShouldResolveNameConflict,
        OperationResolvingLocalUnicodeEquivalentNameConflict = ShouldResolveLocalUnicodeEquivalentNameConflict,
        OperationHashingFile = ShouldComputeLocalFileHash,
        OperationResolvingVersionConflict = ShouldResolveVersionConflict,
        OperationUnbindingLinkedFolderOnLocal = ShouldUnmap,
        OperationBindLinkedFolderOnLocal = ShouldMap,
        OperationFixingLocalPath = ShouldFixLocalPath,
        OperationStopSyncingProtectedFolderFiles = UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut,
        OperationRemoveMapping = ShouldRemoveMapping,
        OperationMovingLocally = ShouldMoveLocally,
        OperationPrepareMappedFolder = ShouldPrepareMappedFolder,
        AcknowledgingRemoteDeletion = ShouldDeleteFromServer,
        DeletingLocal = ShouldDeleteLocally,
        ResolvingNameConflict = ShouldResolveNameConflict,

        // Task scheduler groups (one name for each activity state)
        LocalAdded = ShouldComputeLocalFileHash,
        /// <summary>
        /// The 22 group names here each point to a different activity state, so a state maps back
        /// to at most one group name.
        /// </summary>
        RemoteAdded = ShouldUnlink,
        LocalModified = ShouldResolveServerUnicodeEquivalentNameConflict,
        LocalRestored = ShouldResolveServerAlternateNameConflict,
        UploadedForNewCloneFile = ShouldUpload,
        UploadedForNewCloneFileRevision = ShouldCreateFolderOnServer,
        UploadedForMoveOrRenameOrRevision = ShouldMoveOnServer,
        UploadedForDeletionNotification = ShouldDeleteFromServer,
        LocalForEncryption = ShouldResolveVersionConflict,
        Downloaded = ShouldDownload,
        DownloadedCloneAdded = ShouldCreateFolderLocally,
        DownloadedCloneDeleted = ShouldDeleteLocally,
        DownloadedCloneMoved = ShouldMoveLocally,
        DownloadedCloneRenamed = ShouldResolveNameConflict,
        DownloadedCloneModified = ShouldFixLocalPath,
        DownloadedLocalConflict = ShouldResolveLocalUnicodeEquivalentNameConflict,
        DownloadedLocalMissing = ShouldUnmap,
        DownloadedEncryptionFinished = UnmapShouldBeForced,
        DownloadedLocalModifiedConflict = ShouldRemoveMapping,
        CreatingMap = ShouldMap,
        RefreshingMap = ShouldPrepareMappedFolder,
        CopyingChunksFromLocalFile = UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut,

        // Transfer and progress names
        NewItemSyncPending = ShouldUpload,
        /// <summary>
        /// PendingUpload is the same value, 44; both name UploadNeeded, not ShouldUpload (33),
        /// which Uploading and NewItemSyncPending name.
        /// </summary>
        RenameItemSyncPending = UploadNeeded,
        ServerChangeSyncPending = ShouldDownload,
        Uploading = ShouldUpload,
        PendingUpload = UploadNeeded,
        /// <summary>
        /// DeletionOnServerStarted, DeletionScanned and DeletionOnServerInterrupted map to three
        /// distinct states: 34, 26 and 42.
        /// </summary>
        DeletionOnServerStarted = ShouldDeleteFromServer,
        DeletionScanned = DeletionFromServerNeeded,
        DeletionOnServerInterrupted = ServerFileDeletionNeeded,
        /// <summary>
        /// Root and PreviewDownloadedAndSynced both equal Synced (35), so a state compared against
        /// Root matches any synced item.
        /// </summary>
        Root = Synced,
        PreviewDownloadedAndSynced = Synced,
        /// <summary>
        /// VersionConflict is ResolveVersionConflictNeeded (17), not ShouldResolveVersionConflict
        /// (18).
        /// </summary>
        VersionConflict = ResolveVersionConflictNeeded,
    }
}
