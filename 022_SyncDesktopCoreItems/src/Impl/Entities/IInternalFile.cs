/*
 * Internal file contract that adds a last-synced hash, server lock state and version-conflict
 * steps to the public file and internal item contracts.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalFile : IFile, IInternalItem<FileMetadata, IInternalFileVersion>
    {
        FileHash LastSyncedVersionHash { get; set; }
        ServerFileLock ServerLock { get; set; }
        bool IsServerVersionLockedByAnotherUser { get; }

        void InitiateVersionConflict();
        void TryResolveVersionConflict();
    }
}
