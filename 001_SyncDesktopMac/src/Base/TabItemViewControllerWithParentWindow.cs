/*
 * Adds a parent window to the tab controller that the owner supplies through SetParentWindow.
 * VerifyConfigured throws InvalidOperationException while no window is set, and it is virtual so
 * that subclasses can add further checks.
 */
namespace Sync.Desktop.Mac.Base {
	using System;
	using AppKit;
	using Foundation;

	public class TabItemViewControllerWithParentWindow : TabItemViewController {

		protected TabItemViewControllerWithParentWindow(string nibNameOrNull, NSBundle bundleOrNull) : base(nibNameOrNull, bundleOrNull) {
		}

		protected NSWindow ParentWindow { get; private set; }

		public void SetParentWindow(NSWindow parentWindow) {
			ParentWindow = parentWindow;
		}

		protected virtual void VerifyConfigured() {
			if (ParentWindow == null) {
				throw new InvalidOperationException("Parent window is not set");
			}
		}
	}
}
