namespace Sync.Desktop.Mac {
	using Foundation;

	partial class UnifiedLoginWindowController {

		[Outlet]
		AppKit.NSProgressIndicator loadingProgressBar { get; set; }

		[Outlet]
		AppKit.NSTextField loadingTextLabel { get; set; }

		[Outlet]
		AppKit.NSTextField loginErrorHelp { get; set; }

		[Outlet]
		AppKit.NSImageView loginErrorImage { get; set; }

		[Outlet]
		AppKit.NSTextField loginErrorMessage { get; set; }

		[Outlet]
		AppKit.NSButton retryLoginButton { get; set; }

		[Action("retryLogin:")]
		partial void retryLogin(NSObject sender);

		void ReleaseDesignerOutlets() {
			if (loadingProgressBar != null) {
				loadingProgressBar.Dispose();
				loadingProgressBar = null;
			}

			if (loadingTextLabel != null) {
				loadingTextLabel.Dispose();
				loadingTextLabel = null;
			}

			if (loginErrorHelp != null) {
				loginErrorHelp.Dispose();
				loginErrorHelp = null;
			}

			if (loginErrorImage != null) {
				loginErrorImage.Dispose();
				loginErrorImage = null;
			}

			if (loginErrorMessage != null) {
				loginErrorMessage.Dispose();
				loginErrorMessage = null;
			}

			if (retryLoginButton != null) {
				retryLoginButton.Dispose();
				retryLoginButton = null;
			}
		}
	}
}
