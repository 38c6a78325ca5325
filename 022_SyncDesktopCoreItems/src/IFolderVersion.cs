/*
 * Names the item version interface specialised to folder metadata.
 */
namespace Sync.Desktop.Core.Items
{
	public interface IFolderVersion : IItemVersion<FolderMetadata>
    {
    }
}
