using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    /// <summary>
    /// Represents a linked folder.
    /// </summary>
    public interface ILinkedFolder : IFileSpace, IFolder, IItem<FolderMetadata, IFolderVersion>
    {
        /// <summary>
        /// Gets a path where the folder is linked.
        /// </summary>
        ServerPath LinkPath { get; }
    }
}
