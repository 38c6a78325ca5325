namespace Sync.Desktop.Core.Items.Activities
{
    /// <summary>
    /// Defines types of activities that can be done with items being synced.
    /// </summary>
    public enum ItemActivityType
    {
        /// <summary>
        /// Used for creating a new folder on server.
        /// </summary>
        CreateOnServer,
        /// <summary>
        /// Used for creating a new file or folder locally.
        /// </summary>
        CreateLocally,
        /// <summary>
        /// Used for uploading a new file content or new folder.
        /// </summary>
        Upload,
        Download,
        DeleteFromServer,
        DeleteLocally,
        ResolveVersionConflict,
        ResolveNameConflict,
        ResolveLocalUnicodeEquivalentNameConflict,
        ResolveServerUnicodeEquivalentNameConflict,
        ResolveServerAlternateNameConflict,
        FixLocalPath,
        ComputeLocalFileHash,
        ForceUnmap,
        PrepareMappedFolder,
        RemoveMapping,
        MoveOnServer,
        MoveLocally,
        UnsyncFilesWithProtectedLocalVersion,

        // The names the engine's rules give the activities above
        HashingFile = ComputeLocalFileHash,
        FolderCreateOnClient = CreateLocally,
        Delete = DeleteLocally,
        FileDownload = Download,
        FixPath = FixLocalPath,
        ForcedUnmapFolder = ForceUnmap,
        LinkFolder = PrepareMappedFolder,
        Rename = MoveLocally,
        StopSyncingFilesInProtectedFolder = UnsyncFilesWithProtectedLocalVersion,
        CreateFolder = CreateOnServer,
        UnlinkFolder = DeleteFromServer,
        Move = MoveOnServer,
        ResolvingServerAlternateNameConflict = ResolveServerAlternateNameConflict,
        ResolvingServerUnicodeEquivalentNameConflict = ResolveServerUnicodeEquivalentNameConflict
    }
}
