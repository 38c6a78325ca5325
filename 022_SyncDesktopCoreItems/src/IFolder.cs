using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
	/// <summary>An item that contains subitems.</summary>
    public interface IFolder : IItem<FolderMetadata, IFolderVersion>
    {
		bool IsAnyDescendantInProcess { get; }

		/// <summary>Checks if any descendant needs sync and this one is not being synced.</summary>
		bool DoesAnyDescendantNeedSync { get; }
    }
}
