namespace Sync.Common.Entities.FileSystem
{
  public enum ClientFileStatus
  {
    Reading,
    Editing,
    Uploading,
    PendingUpload,
    Closed,

    // The names the storage layer gives the same statuses.
    FileStateOpenedButHaventSaved = Reading,
    FileContentVersionSynced = Editing,
    FileChangesUploadingState = Uploading,
    FileChangesPendingUploadState = PendingUpload,
    FileIsClosed = Closed
  }
}
