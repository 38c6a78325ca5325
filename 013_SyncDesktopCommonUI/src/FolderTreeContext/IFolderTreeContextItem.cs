using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Common.UI.FolderTreeContext
{
	/// <summary>
	/// The selective sync choice for one folder of the tree.
	/// </summary>
	public interface IFolderTreeContextItem
	{
		ServerPath ServerPath { get; }

		ServerPath ServerFileSpacePath { get; }

		bool IsSyncExplicitlyDisabled { get; }
	}
}
