/*
 * Base controller for a nib-backed tab page whose owner places its view by passing a frame to
 * SetViewFrame.
 */
namespace Sync.Desktop.Mac.Base {
	using AppKit;
	using CoreGraphics;
	using Foundation;

	public class TabItemViewController :NSViewController {

		protected TabItemViewController(string nibNameOrNull, NSBundle bundleOrNull) : base(nibNameOrNull, bundleOrNull) {
		}

		public void SetViewFrame(CGRect frame) {
			View.Frame = frame;
		}
	}
}
