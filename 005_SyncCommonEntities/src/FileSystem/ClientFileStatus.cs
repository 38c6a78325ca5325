namespace Sync.Common.Entities.FileSystem
{
  public enum ClientFileStatus
  {
    Reading,
    Editing,
    Uploading,
    PendingUpload,
    Closed
  }
}
