namespace Sync.Desktop.Mac
{
	using System.CodeDom.Compiler;
	using Foundation;


	/// <summary>
	/// Partial UnlinkWindowController class
	/// </summary>
	public partial class UnlinkWindowController
	{
		[Outlet]
		private AppKit.NSTextField message { get; set; }

		[Outlet]
		private AppKit.NSButton restartButton { get; set; }

		[Outlet]
		private AppKit.NSButton shutdownButton { get; set; }

		[Outlet]
		private AppKit.NSProgressIndicator unlinkProgress { get; set; }
		
		[Action ("restart:")]
		partial void restart (Foundation.NSObject sender);
		
		[Action ("shutdown:")]
		partial void shutdown (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets ()
		{
			if (message != null) {
				message.Dispose ();
				message = null;
			}

			if (restartButton != null) {
				restartButton.Dispose ();
				restartButton = null;
			}

			if (shutdownButton != null) {
				shutdownButton.Dispose ();
				shutdownButton = null;
			}

			if (unlinkProgress != null) {
				unlinkProgress.Dispose ();
				unlinkProgress = null;
			}
		}
	}
}
