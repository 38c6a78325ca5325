using System;
using System.Collections.Generic;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Common.UI.FolderTreeContext
{
	/// <summary>
	/// Keeps the selective sync choices that the user makes in a folder tree until they are applied.
	/// </summary>
	public interface ITreeFolderContext
	{
		/// <summary>
		/// Whether the folder's sync is disabled, as chosen in the tree or else as the folder has it.
		/// </summary>
		bool IsSyncExplicitlyDisabled(FolderDto folder);

		void SetSyncExplicitlyDisabled(FolderDto folder, bool isSyncExplicitlyDisabled);

		/// <summary>
		/// The folders whose choice differs from what they have.
		/// </summary>
		IEnumerable<IFolderTreeContextItem> GetEffectiveChanges();

		void RemoveContextFolders(Func<IFolderTreeContextItem, bool> predicate);

		void ClearContext();
	}
}
