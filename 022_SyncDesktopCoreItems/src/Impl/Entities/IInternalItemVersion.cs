/*
 * Adds dirty tracking and calls that change a version's existence or mapping state to an item
 * version; the generic form also lets internal code replace the version's typed metadata.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalItemVersion : IItemVersion
    {
        bool IsDirty { get; }

        void MarkAsNonexistent();
        void MarkAsNotMapped();
        void MarkAsExistent();
        void ResetDirty();
    }

    internal interface IInternalItemVersion<TMetadata> : IItemVersion<TMetadata>, IInternalItemVersion where TMetadata : FileSystemEntryMetadata
    {
        void SetMetadata(TMetadata newMetadata);
    }
}
