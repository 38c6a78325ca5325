/*
 * Drives one row of the selective-sync folder tree, bound to a TreeFolderViewModelContainer.
 * AwakeFromNib lays out the row: root rows hide the checkbox and shift the icon and label left. It
 * also subscribes non-root rows to view-model changes and fills in the icon, ignored marker,
 * title, checkbox state and tooltip. Clicking the checkbox writes IsChecked back to the view
 * model, and the PropertyChanged subscription then refreshes the checkbox and tooltip.
 */
using System;
using Foundation;
using AppKit;
using System.ComponentModel;
using CoreGraphics;
using Sync.Desktop.Common.UI.FolderTreeContext;

namespace Sync.Desktop.Mac
{
	[Register("SelectiveSyncCellController")]
	public class SelectiveSyncCellController : NSViewController
	{
		static readonly string LocalFolderIcon = "folder";
		static readonly string SharedFolderIcon = "folder-shared";
		static readonly string ReadonlySharedFolderIcon = "folder-shared-view";
		static readonly string IgnoredItemIcon = "ignoredItem";

		/// <summary>
		/// Set only by the (item, isRoot) constructor and read in AwakeFromNib. Rows built with the
		/// other constructors leave it null.
		/// </summary>
		private readonly TreeFolderViewModelContainer innerItem;
		private readonly bool isRoot;

		[Outlet]
		private NSImageView folderInfoIcon { get; set; }

		[Outlet]
		private NSImageView ignoredImage { get; set; }

		[Outlet]
		private NSButton syncEnabledCheck { get; set; }

		[Outlet]
		private NSTextField titleLabel { get; set; }

		#region Constructors

		// Called when created from unmanaged code
		public SelectiveSyncCellController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SelectiveSyncCellController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public SelectiveSyncCellController () : base("SelectiveSyncCell", NSBundle.MainBundle)
		{
			Initialize ();
		}

		public SelectiveSyncCellController (TreeFolderViewModelContainer item, bool isRoot) : base("SelectiveSyncCell", NSBundle.MainBundle)
		{ 
			innerItem = item;
			this.isRoot = isRoot;

			Initialize ();
		}

		#endregion

		//strongly typed view accessor
		public new SelectiveSyncCell View {
			get {
				return (SelectiveSyncCell)base.View;
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			var originalFolderIconFrame = folderInfoIcon.Frame;

			if (this.isRoot)
			{
				this.syncEnabledCheck.Hidden = true;

				// Root rows move the icon to x=5 and put the label 1 point past the icon's right
				// edge. Example: an icon 16 wide gives a label at x = 5 + 16 + 1 = 22.
				CGRect folderInofIconFrame = new CGRect(5, originalFolderIconFrame.Top, originalFolderIconFrame.Width, originalFolderIconFrame.Height);
				folderInfoIcon.Frame = folderInofIconFrame;

				var labelFrame = this.titleLabel.Frame;
				CGRect titleLabelFrame = new CGRect(folderInofIconFrame.Left + folderInofIconFrame.Width + 1, labelFrame.Top, labelFrame.Width, labelFrame.Height);
				this.titleLabel.Frame = titleLabelFrame;

			}
			else
			{
				// Ignored folders get no checkbox but are still subscribed to changes.
				this.syncEnabledCheck.Hidden = this.innerItem.ViewModel.IsIgnored;
				this.innerItem.ViewModel.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) 
				{
					// IsPartiallySynced affects both the checkbox and the tooltip, so it appears
					// in both tests.
					if (e.PropertyName == nameof(this.innerItem.ViewModel.IsChecked) || e.PropertyName == nameof(this.innerItem.ViewModel.IsPartiallySynced))
					{
						this.UpdateCheckButtonState();
					}
					if (e.PropertyName == nameof(this.innerItem.ViewModel.IsSyncExplicitlyDisabled) || e.PropertyName == nameof(this.innerItem.ViewModel.IsPartiallySynced))
					{
						this.UpdateTooltip();
					}
				};
			}

			this.ignoredImage.Hidden = !this.innerItem.ViewModel.IsIgnored;
			this.ignoredImage.Image = NSImage.ImageNamed(IgnoredItemIcon);

			this.titleLabel.StringValue = innerItem.ViewModel.Name;
			this.UpdateFolderIcon();
			this.UpdateCheckButtonState();
			this.UpdateTooltip();
		}

		void Initialize ()
		{
		}

		[Action("isSyncEnabledCheckBoxClicked:")]
		private void isSyncEnabledCheckBoxClicked(NSObject sender){
			// Toggle rule: null (mixed) becomes false, true becomes false, and false becomes true.
			// A partially checked folder therefore becomes unchecked on the first click.
			this.innerItem.ViewModel.IsChecked = this.innerItem.ViewModel.IsChecked == null ? false : !this.innerItem.ViewModel.IsChecked;
		}

		private void UpdateCheckButtonState()
		{
			// Three-state mapping: null gives Mixed, true gives On, false gives Off.
			this.syncEnabledCheck.State = (this.innerItem.ViewModel.IsChecked == null) ? NSCellStateValue.Mixed : (this.innerItem.ViewModel.IsChecked.Value ? NSCellStateValue.On : NSCellStateValue.Off);
		}

		private void UpdateTooltip()
		{
		    // Only non-root, partially synced folders get a tooltip, and its text depends on
		    // IsSyncExplicitlyDisabled. Every other row has its tooltip cleared.
		    if (!this.isRoot && this.innerItem.ViewModel.IsPartiallySynced)
		    {
		        this.titleLabel.ToolTip = this.innerItem.ViewModel.IsSyncExplicitlyDisabled ? "New subfolders will not be synced by default" : "New subfolders will be synced by default";
		    }
		    else
		    {
		        this.titleLabel.ToolTip = string.Empty;
		    }
		}

		void ReleaseDesignerOutlets ()
		{
			if (folderInfoIcon != null)
			{
				folderInfoIcon.Dispose();
				folderInfoIcon = null;
			}
			if (syncEnabledCheck != null)
			{
				syncEnabledCheck.Dispose();
				syncEnabledCheck = null;
			}
			if (titleLabel != null)
			{
				titleLabel.Dispose();
				titleLabel = null;
			}
			if (ignoredImage != null)
			{
				ignoredImage.Dispose();
				ignoredImage = null;
			}
		}

		void UpdateFolderIcon()
		{
			// The read-only link test comes first so it wins over the plain link icon. If none of
			// the three flags is set, the icon keeps its nib image.
			if (this.innerItem.ViewModel.IsReadOnlyLinkFolder)
			{
				this.folderInfoIcon.Image = NSImage.ImageNamed(ReadonlySharedFolderIcon);
			}
			else if (this.innerItem.ViewModel.IsLinkFolder)
			{
				this.folderInfoIcon.Image = NSImage.ImageNamed(SharedFolderIcon);	
			}
			else if (this.innerItem.ViewModel.IsLocalFolder)
			{
				this.folderInfoIcon.Image = NSImage.ImageNamed(LocalFolderIcon);
			}

		}
    }
}
