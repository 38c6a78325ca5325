/*
 * File version whose content can be marked as not yet determined.
 */
namespace Sync.Desktop.Core.Items
{
	public interface IFileVersion : IItemVersion<FileMetadata>
    {
		bool IsUndetermined { get; }
    }
}
