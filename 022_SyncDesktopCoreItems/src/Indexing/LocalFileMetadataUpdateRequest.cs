using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Indexing
{
    /// <summary>A request to set the local version metadata of a file that is already known (hashed or downloaded).</summary>
    public class LocalFileMetadataUpdateRequest : LocalIndexingRequest
    {
        public LocalFileMetadataUpdateRequest(LocalPath path, FileMetadata newFileMetadata, Action<LocalItemKey, bool> indexingCompleted = null)
            : base(new LocalItemKey(path, FileSystemEntryType.File), IndexingDepth.ItemOnly, indexingCompleted)
        {
            Guard.NotNull(newFileMetadata, "newFileMetadata");

            Metadata = newFileMetadata;
        }

        public FileMetadata Metadata { get; private set; }
    }
}
