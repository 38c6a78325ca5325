/*
 * Asks the local indexer to flush metadata for one file, keyed as a file entry, with an optional
 * callback for when indexing completes.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Indexing
{
    public class LocalFileFlushMetaDataRequest : LocalIndexingRequest
    {
        public LocalFileFlushMetaDataRequest(LocalPath filePath, Action<LocalItemKey, bool> indexingCompleted = null)
            : base(new LocalItemKey(filePath, FileSystemEntryType.File), indexingCompleted)
        {
        }
    }
}
