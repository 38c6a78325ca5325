using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Indexing
{
    /// <summary>A request to index an item moved locally from <see cref="OldItemPath"/> to the path of its key.</summary>
    public class LocalMoveIndexingRequest : LocalIndexingRequest
    {
        public LocalMoveIndexingRequest(LocalItemKey itemKey, LocalPath oldItemPath, Action<LocalItemKey, bool> indexingCompleted = null)
            : base(itemKey, null, indexingCompleted)
        {
            Guard.NotNull(oldItemPath, "oldItemPath");

            OldItemPath = oldItemPath;
        }

        public LocalPath OldItemPath { get; private set; }

        public override string ToString() => $"{base.ToString()}, OldItemPath: '{OldItemPath}'";
    }
}
