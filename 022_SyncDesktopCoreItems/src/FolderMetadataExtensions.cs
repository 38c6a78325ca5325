/*
 * Copies folder metadata with a new alternate name, keeping the original instance unchanged.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    public static class FolderMetadataExtensions
    {
	    public static FolderMetadata WithNewAlternateName(this FolderMetadata fileMetadata, string newAlternateName)
	    {
	        Guard.NotNull(fileMetadata, nameof(fileMetadata));

	        // Only the creation date and tags come from the source; the alternate name is the
	        // given one.
	        return new FolderMetadata(
                creationTimestamp: fileMetadata.CreationDate,
	            alternateName: newAlternateName,
	            tags: fileMetadata.Tags
	        );
	    }
    }
}
