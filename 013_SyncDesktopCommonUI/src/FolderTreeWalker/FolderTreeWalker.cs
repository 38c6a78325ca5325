using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Queries;

namespace Sync.Desktop.Common.UI.FolderTreeWalker
{
	/// <summary>
	/// Walks the folder tree that the item manager knows, one level at a time.
	/// </summary>
	public class FolderTreeWalker
	{
		private readonly IItemManager itemManager;

		public FolderTreeWalker(IItemManager itemManager)
		{
			Guard.NotNull(itemManager, "itemManager");

			this.itemManager = itemManager;
		}

		/// <summary>
		/// The sub-folders of the folder, ordered by name.
		/// </summary>
		public IEnumerable<FolderDto> GetSubfolders(FolderDto folder)
		{
			Guard.NotNull(folder, "folder");

			var query = ItemQueries.Create<IFolder>()
				.Where(f => f.ParentFolder != null && f.ParentFolder.ID == folder.ID)
				.BuildWithDefaultOptions();

			return itemManager.FindItems(query).OfType<FolderDto>().OrderBy(f => f.GetEffectiveName());
		}
	}
}
