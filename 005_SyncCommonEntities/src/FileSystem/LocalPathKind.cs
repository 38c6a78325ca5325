/*
 * Lists macOS file system types and local path conventions; WindowsGeneric equals zero, the
 * default.
 */
namespace Sync.Common.Entities.FileSystem
{
  public enum OsxFileSystemType
  {
    Undetermined,
    HfsPlus,
    Apfs,
    HFSPlus = HfsPlus
  }

  public enum LocalPathKind
  {
    WindowsGeneric = default(int),
    UnixGeneric,
    OsxHfsPlus,
    OsxApfs
  }
}
