/*
 * DTO for a file item. It adds the last-synced hash, server lock data and a locked-by-current-user
 * flag to the shared item DTO, and reports its entry type as File.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Represents <see cref="IFile"/>'s specific DTO class.</summary>
    public class FileDto : ItemDto<FileVersionDto, FileMetadata>
    {
        public FileHash LastSyncedVersionHash { get; set; }

        public ServerFileLock ServerLock { get; set; }

        public bool IsServerVersionLockedByCurrentUser { get; set; }

        public override FileSystemEntryType GetFileSystemEntryType() => FileSystemEntryType.File;
    }
}
