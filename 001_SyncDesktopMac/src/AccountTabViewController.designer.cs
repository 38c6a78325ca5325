namespace Sync.Desktop.Mac
{
	using System.CodeDom.Compiler;
	using Foundation;


	/// <summary>
	/// Partial AccountTabViewController class
	/// </summary>
	public partial class AccountTabViewController
	{
		[Outlet]
		private AppKit.NSButton deleteLocalFolderButton { get; set; }

		[Outlet]
		private AppKit.NSTextField deleteLocalFolderWording { get; set; }

		[Outlet]
		private AppKit.NSButton keepLocalFolderButton { get; set; }

		[Outlet]
		private AppKit.NSTextField keepLocalFolderWording { get; set; }

		[Outlet]
		private AppKit.NSButton panelCloseButton { get; set; }

		[Outlet]
		private AppKit.NSButton panelUnlinkButton { get; set; }

		[Outlet]
		private AppKit.NSButton unlinkButton { get; set; }

		[Outlet]
		private AppKit.NSPanel unlinkSettingsPanel { get; set; }

		[Outlet]
		private AppKit.NSTextField userNameTextBlock { get; set; }
		
		[Action ("panelCloseButtonClicked:")]
		partial void panelCloseButtonClicked (AppKit.NSButton sender);
		
		[Action ("panelUnlinkButtonClicked:")]
		partial void panelUnlinkButtonClicked (Foundation.NSObject sender);
		
		[Action ("toggleUnlinkMode:")]
		partial void toggleUnlinkMode (AppKit.NSButton sender);
		
		[Action ("unlinkButtonPressed:")]
		partial void unlinkButtonPressed (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (userNameTextBlock != null) {
				userNameTextBlock.Dispose ();
				userNameTextBlock = null;
			}

			if (deleteLocalFolderButton != null) {
				deleteLocalFolderButton.Dispose ();
				deleteLocalFolderButton = null;
			}

			if (deleteLocalFolderWording != null) {
				deleteLocalFolderWording.Dispose ();
				deleteLocalFolderWording = null;
			}

			if (keepLocalFolderButton != null) {
				keepLocalFolderButton.Dispose ();
				keepLocalFolderButton = null;
			}

			if (keepLocalFolderWording != null) {
				keepLocalFolderWording.Dispose ();
				keepLocalFolderWording = null;
			}

			if (panelCloseButton != null) {
				panelCloseButton.Dispose ();
				panelCloseButton = null;
			}

			if (panelUnlinkButton != null) {
				panelUnlinkButton.Dispose ();
				panelUnlinkButton = null;
			}

			if (unlinkButton != null) {
				unlinkButton.Dispose ();
				unlinkButton = null;
			}

			if (unlinkSettingsPanel != null) {
				unlinkSettingsPanel.Dispose ();
				unlinkSettingsPanel = null;
			}
		}
	}
}
