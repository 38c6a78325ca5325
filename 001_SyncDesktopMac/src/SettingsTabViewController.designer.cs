namespace Sync.Desktop.Mac
{
	using System.CodeDom.Compiler;
	using Foundation;


	/// <summary>
	/// Partial SettingsTabViewController class
	/// </summary>
	public partial class SettingsTabViewController
	{
		[Outlet]
		private AppKit.NSProgressIndicator changeLocationProgressBar { get; set; }

		[Outlet]
		private AppKit.NSTextField changeLocationProgressMessage { get; set; }

		[Outlet]
		private AppKit.NSTextField changeLocationProgressTitle { get; set; }

		[Outlet]
		private AppKit.NSPanel changeLocationProgressWindow { get; set; }

		[Outlet]
		private AppKit.NSTextField changeLocationWarning { get; set; }

		[Outlet]
		private AppKit.NSBox changeLocationWarningBox { get; set; }

		[Outlet]
		private AppKit.NSTextField syncFolderLocationLabel { get; set; }

		[Outlet]
		private AppKit.NSPathControl syncFolderPathControl { get; set; }
		
		[Action ("selectedPathChanged:")]
		partial void selectedPathChanged (AppKit.NSPathControl sender);
		
		private void ReleaseDesignerOutlets ()
		{
			if (changeLocationWarningBox  != null) {
				changeLocationWarningBox .Dispose ();
				changeLocationWarningBox  = null;
			}

			if (changeLocationProgressBar != null) {
				changeLocationProgressBar.Dispose ();
				changeLocationProgressBar = null;
			}

			if (changeLocationProgressMessage != null) {
				changeLocationProgressMessage.Dispose ();
				changeLocationProgressMessage = null;
			}

			if (changeLocationProgressTitle != null) {
				changeLocationProgressTitle.Dispose ();
				changeLocationProgressTitle = null;
			}

			if (changeLocationProgressWindow != null) {
				changeLocationProgressWindow.Dispose ();
				changeLocationProgressWindow = null;
			}

			if (changeLocationWarning != null) {
				changeLocationWarning.Dispose ();
				changeLocationWarning = null;
			}

			if (syncFolderLocationLabel != null) {
				syncFolderLocationLabel.Dispose ();
				syncFolderLocationLabel = null;
			}

			if (syncFolderPathControl != null) {
				syncFolderPathControl.Dispose ();
				syncFolderPathControl = null;
			}
		}
	}
}
