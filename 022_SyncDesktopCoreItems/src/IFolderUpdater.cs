/*
 * Batch updater that collects child entries by path with their metadata.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
	public interface IFolderUpdater<in TPath> : IBatchUpdater where TPath : Path
	{
		void AddItem(TPath path, FileSystemEntryMetadata metadata);
	}
}
