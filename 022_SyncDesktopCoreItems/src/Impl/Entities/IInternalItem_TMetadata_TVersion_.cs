/*
 * Internal item contract over a metadata type and a covariant version type: server and local
 * metadata, the version list, lookup by version type, and replacing one version's metadata.
 */
namespace Sync.Desktop.Core.Items.Impl.Entities
{
    using System.Collections.Generic;

    internal interface IInternalItem<TMetadata, out TVersion> : IInternalItem, IItem
        where TMetadata : FileSystemEntryMetadata
        where TVersion : class, IInternalItemVersion<TMetadata>
    {
        TMetadata ServerVersionMetadata { get; }

        TMetadata LocalVersionMetadata { get; }

        IEnumerable<TVersion> InternalVersions { get; }

        TVersion InternalGetVersion(ItemVersionType versionType);

        void SetVersionMetadata(ItemVersionType versionType, TMetadata newMetadata);
    }
}
