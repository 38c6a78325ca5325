/*
 * Queue of local indexing requests, with delayed indexing of one item key at a given depth, an
 * emptiness check and a check for queued full scans over mapping paths.
 */
namespace Sync.Desktop.Core.Items.Indexing
{
    using System.Collections.Generic;
    using Sync.Common.Entities.FileSystem;

    public interface ILocalIndexingRequestQueue
    {
        bool IsEmpty { get; }

        void EnqueueForDelayedIndexing(LocalItemKey itemKey, IndexingDepth indexingDepth = IndexingDepth.Self);

        void Enqueue(LocalIndexingRequest request);

        bool HasFullScanQueued(IEnumerable<LocalPath> mappingsPaths);
    }
}
