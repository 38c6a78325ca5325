/*
 * Declares an item with typed server and local versions; TVersion is covariant, and TMetadata is
 * its metadata type.
 */
namespace Sync.Desktop.Core.Items
{
    public interface IItem<TMetadata, out TVersion> : IItem
        where TMetadata : FileSystemEntryMetadata
        where TVersion : class, IItemVersion<TMetadata>
    {
        TVersion ServerVersion { get; }
        TVersion LocalVersion { get; }

        TVersion GetVersion(ItemVersionType versionType);
    }
}
