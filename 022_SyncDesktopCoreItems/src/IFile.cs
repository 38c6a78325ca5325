/*
 * A file item exposing its last synced hash and a transfer check.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
	public interface IFile : IItem<FileMetadata, IFileVersion>
    {
		FileHash LastSyncedVersionHash { get; }

		bool ShouldTransfer(ItemVersionType sourceVersionType, bool estimate = false);
    }
}
