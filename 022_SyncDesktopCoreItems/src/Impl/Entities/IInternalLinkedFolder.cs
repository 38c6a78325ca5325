/*
 * Internal linked-folder contract joining folder and file-space views; it redeclares IsUnlinked
 * with new, hiding the inherited one, and adds an unlink flag notification and server revision set
 * and clear.
 */
namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalLinkedFolder : ILinkedFolder, IFileSpace, IFolder, IItem<FolderMetadata, IFolderVersion>, IItem, IInternalFolder, IInternalItem<FolderMetadata, IInternalFolderVersion>, IInternalItem
    {
        new bool IsUnlinked { get; }

        void NotifyChildrenLinkedFolderShouldBeUnlinked(bool shouldBeUnlinked);

        void SetServerRevision(long newRevision);

        void ClearServerRevision();
    }
}
