/*
 * Kinds of server entries: file, folder, link or share.
 */
namespace Sync.Common.Entities.FileSystem
{
  public enum ServerFileSystemEntryType
  {
    File,
    Folder,
    Link,
    Share
  }
}
