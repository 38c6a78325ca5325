/*
 * Builds a lazily loaded tree of folder view models on top of a walker and a shared choice
 * context. Subfolders load the first time Folders is read. Setting IsChecked writes the choice for
 * this folder and every loaded descendant into the context, then raises change notifications on
 * this node, those descendants and each ancestor, so bound check boxes refresh their tri-state
 * display.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items.Dto;
using Walker = Sync.Desktop.Common.UI.FolderTreeWalker.FolderTreeWalker;

namespace Sync.Desktop.Common.UI.FolderTreeContext
{
	/// <summary>
	/// One folder of the selective sync tree: its sub-folders and whether it is synced (checked), not synced
	/// (unchecked) or synced with some sub-folders left out (neither). Checking or unchecking a folder does the
	/// same to its sub-folders; the choices stay in the context until they are applied.
	/// </summary>
	public class TreeFolderViewModel : INotifyPropertyChanged
	{
		private readonly Walker walker;
		private readonly ITreeFolderContext context;
		private readonly FolderDto folder;
		private readonly TreeFolderViewModel parent;
		/// <summary>
		/// Stays null until Folders is first read; the code below treats null as no subfolders
		/// loaded.
		/// </summary>
		private List<TreeFolderViewModel> folders;

		private TreeFolderViewModel(Walker walker, ITreeFolderContext context, FolderDto folder, string name, TreeFolderViewModel parent)
		{
			this.walker = walker;
			this.context = context;
			this.folder = folder;
			this.parent = parent;
			Name = name;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public static TreeFolderViewModel Create(Walker walker, ITreeFolderContext context, FolderDto folder, string name)
		{
			Guard.NotNull(walker, "walker");
			Guard.NotNull(context, "context");
			Guard.NotNull(folder, "folder");

			return new TreeFolderViewModel(walker, context, folder, name ?? folder.GetEffectiveName(), null);
		}

		public string Name { get; private set; }

		public IList<TreeFolderViewModel> Folders
		{
			get
			{
				return folders ?? (folders = walker.GetSubfolders(folder)
					.Select(subfolder => new TreeFolderViewModel(walker, context, subfolder, subfolder.GetEffectiveName(), this))
					.ToList());
			}
		}

		public bool IsIgnored
		{
			get { return folder.IsIgnored; }
		}

		public bool IsLinkFolder
		{
			get { return folder.IsLinkedFolder; }
		}

		public bool IsReadOnlyLinkFolder
		{
			get { return folder.IsLinkedFolder && folder.PermissionLevel == PermissionLevel.View; }
		}

		public bool IsLocalFolder
		{
			get { return folder.Mapping != null; }
		}

		public bool IsSyncExplicitlyDisabled
		{
			get { return context.IsSyncExplicitlyDisabled(folder); }
		}

		/// <summary>
		/// Whether some sub-folder that was looked at is synced otherwise than this folder.
		/// </summary>
		public bool IsPartiallySynced
		{
			// Only loaded subfolders count, so a folder never expanded reports false. Example:
			// this folder is synced and one loaded child is unchecked, so the child differs and
			// this returns true.
			get { return folders != null && folders.Any(subfolder => subfolder.IsSyncExplicitlyDisabled != IsSyncExplicitlyDisabled || subfolder.IsPartiallySynced); }
		}

		public bool? IsChecked
		{
			// Null shows the indeterminate state; otherwise checked means sync is not disabled.
			get { return IsPartiallySynced ? (bool?)null : !IsSyncExplicitlyDisabled; }
			set
			{
				// A null value counts as false, so setting the indeterminate state unchecks the
				// folder: null becomes false, negated to true, meaning disabled.
				SetSyncExplicitlyDisabled(!(value ?? false));

				// Ancestors are notified last because their partial state is derived from this
				// subtree.
				for (var ancestor = parent; ancestor != null; ancestor = ancestor.parent)
				{
					ancestor.RaiseSyncStateChanged();
				}
			}
		}

		private void SetSyncExplicitlyDisabled(bool isSyncExplicitlyDisabled)
		{
			context.SetSyncExplicitlyDisabled(folder, isSyncExplicitlyDisabled);

			if (folders != null)
			{
				// Unloaded descendants get no context entry, so once loaded they read their
				// folder's own value.
				folders.ForEach(subfolder => subfolder.SetSyncExplicitlyDisabled(isSyncExplicitlyDisabled));
			}

			RaiseSyncStateChanged();
		}

		private void RaiseSyncStateChanged()
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs("IsSyncExplicitlyDisabled"));
				handler(this, new PropertyChangedEventArgs("IsPartiallySynced"));
				handler(this, new PropertyChangedEventArgs("IsChecked"));
			}
		}
	}
}
