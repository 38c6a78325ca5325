using Sync.Common.Utils;

namespace Sync.Desktop.Core.Items
{
    /// <summary>
    /// Represents information about an item version. 
    /// It can be a server version of the item (a copy of the item present on the server), or a local version of the item (a copy of the item present on the computer).
    /// </summary>
    public interface IItemVersion
    {
        /// <summary>
        /// Gets a type of the item version (server or local).
        /// </summary>
        ItemVersionType Type { get; }

        /// <summary>
        /// Gets a state of the item version (not mapped, exists or does not exist).
        /// </summary>
        ItemVersionState State { get; }

        /// <summary>
        /// Gets a file system entry metadata (name, path, type, etc.)
        /// </summary>
        FileSystemEntryMetadata Metadata { get; }

        /// <summary>
        /// Gets a value indicating whether the path of the item version is mapped to the local folder.
        /// </summary>
        bool IsMapped { get; }

        /// <summary>
        /// Gets the last version revision.
        /// </summary>
        long? Revision { get; }

        void SetRevision(long revision);
    }

    /// <summary>
    /// Represents information about an item version. 
    /// It can be a server version of the item (a copy of the item present on the server), or a local version of the item (a copy of the item present on the computer).
    /// </summary>
    /// <typeparam name="TMetadata">The type of the item version metadata.</typeparam> 
    public interface IItemVersion<out TMetadata> : IItemVersion where TMetadata : FileSystemEntryMetadata
    {
        /// <summary>
        /// Gets a file system entry metadata (name, path, type, etc.).
        /// </summary>
        new TMetadata Metadata { get; }
    }
}
