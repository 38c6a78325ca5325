/*
 * Gives the engine's rule keys numeric values taken from ItemState, so a cast converts in either
 * direction without a lookup. Any change to the ItemState values it uses changes these values as
 * well.
 */
namespace Sync.Desktop.Core.Items.StateMachine
{
    /// <summary>
    /// The engine's keys for its rules: each value is the <see cref="ItemState"/> (an activity state) in which the
    /// item state machine leaves an item that the rule must handle.
    /// </summary>
    public enum VirtualFileItemState : byte
    {
        LocalFolderCreateRequired = ItemState.ShouldCreateFolderLocally,
        ServerFolderCreateRequired = ItemState.ShouldCreateFolderOnServer,
        ServerDeleteRequired = ItemState.ShouldDeleteFromServer,
        LocalDeleteRequired = ItemState.ShouldDeleteLocally,
        LocalFileDownloadRequired = ItemState.ShouldDownload,
        ServerFileUploadRequired = ItemState.ShouldUpload,
        /// <summary>
        /// The three linked-folder keys map to three separate states: map, unmap and unlink.
        /// </summary>
        LocalMapLinkedFolderRequired = ItemState.ShouldMap,
        LocalUnmapLinkedFolderRequired = ItemState.ShouldUnmap,
        ServerUnlinkLinkedFolderRequired = ItemState.ShouldUnlink,
        /// <summary>
        /// This key maps to the forced-unmap state, not to ShouldUnmap, which the linked-folder
        /// unmap key uses.
        /// </summary>
        LocalUnmapFolderRequired = ItemState.UnmapShouldBeForced,
        LocalOrServerNameConflict = ItemState.ShouldResolveNameConflict,
        LocalUnicodeEquivalentNameConflict = ItemState.ShouldResolveLocalUnicodeEquivalentNameConflict,
        ServerUnicodeEquivalentNameConflict = ItemState.ShouldResolveServerUnicodeEquivalentNameConflict,
        ServerAlternateNameConflict = ItemState.ShouldResolveServerAlternateNameConflict,
        /// <summary>
        /// A new local version is keyed to the version-conflict state.
        /// </summary>
        LocalNewVersionExists = ItemState.ShouldResolveVersionConflict,
        LocalHashCalculationRequired = ItemState.ShouldComputeLocalFileHash,
        LocalMappingFolderPreparationRequired = ItemState.ShouldPrepareMappedFolder,
        LocalUnmappingFolderCleanupRequired = ItemState.ShouldRemoveMapping,
        LocalFileNameCanonicalizationRequired = ItemState.ShouldFixLocalPath,
        ServerItemMoveRequired = ItemState.ShouldMoveOnServer,
        LocalItemMoveRequired = ItemState.ShouldMoveLocally,
        /// <summary>
        /// A failed local file sync is keyed to the state for moving out unsynced files that have a
        /// protected local version.
        /// </summary>
        LocalFileSyncFailed = ItemState.UnsyncedFilesWithProtectedLocalVersionShouldBeMovedOut
    }
}
