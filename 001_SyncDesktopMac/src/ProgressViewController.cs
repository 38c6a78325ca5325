/*
 * Controls a progress window loaded from the "ProgressView" nib. The window has a status message,
 * an optional spinning indicator, and Okay and Cancel buttons chosen by a flags value. It can be
 * shown non-modally or run modally. In modal mode, closing the window by any means goes through
 * OnWindowBeforeClose, which records a DialogResult (Cancel if none was set) and ends the modal
 * session. Button clicks set DialogResult and then close the window.
 */
using System;
using System.Linq;

using AppKit;
using CoreGraphics;
using Foundation;

using NLog;

using Sync.Desktop.Common.UI;

namespace Sync.Desktop.Mac
{
	[Register ("ProgressViewController")]
	public class ProgressViewController : NSWindowController
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Initialize sets only this field. The button outlets change only when MessageBoxButtons
		/// is assigned, so until then they keep their nib visibility.
		/// </summary>
		private ButtonTypes currentButtons;
		private bool isModal;
		private bool showProgressIndicator;
		/// <summary>
		/// Stays Empty until the OK button is first shown, then holds its original nib frame. That
		/// frame is used to put OK back when Cancel is visible.
		/// </summary>
		private CGRect okayButtonInitialFrame;

		[Outlet]
		private NSButton cancelButton { get; set; }

		[Outlet]
		private NSButton okButton { get; set; }

		[Outlet]
		private NSProgressIndicator progressIndicator { get; set; }

		[Outlet]
		private NSTextField statusMessage { get; set; }

		[Action("cancelButtonClicked:")]
		private void cancelButtonClicked(NSButton sender)
		{
			// The result is set before closing because the WillClose handler substitutes Cancel
			// when no result exists.
			DialogResult = ButtonTypes.Cancel;
			CloseProgressWindow();
		}

		[Action("okButtonClicked:")]
		private void okButtonClicked(NSButton sender)
		{
			DialogResult = ButtonTypes.Okay;
			CloseProgressWindow();
		}

		private void ReleaseDesignerOutlets()
		{
			if (cancelButton != null)
			{
				cancelButton.Dispose();
				cancelButton = null;
			}
			if (okButton != null)
			{
				okButton.Dispose();
				okButton = null;
			}
			if (progressIndicator != null)
			{
				progressIndicator.Dispose();
				progressIndicator = null;
			}
			if (statusMessage != null)
			{
				statusMessage.Dispose();
				statusMessage = null;
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public ProgressViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ProgressViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public ProgressViewController () : base ("ProgressView")
		{
			Initialize ();
		}

		#endregion

		//strongly typed window accessor
		public new ProgressView Window {
			get {
				return (ProgressView)base.Window;
			}
		}

		#region Properties

		public bool ShowProgressIndicator {
			get{
				return showProgressIndicator;
			}
			set{
				showProgressIndicator = value;
				// Touches the outlet directly, so this setter needs the nib to be loaded.
				progressIndicator.Hidden = !showProgressIndicator;
				if (showProgressIndicator)
					progressIndicator.StartAnimation (progressIndicator);
				else
					progressIndicator.StopAnimation (progressIndicator);
			}
		}

		public string StatusMessage {
			get {
				return statusMessage.StringValue;
			}
			set {
				statusMessage.StringValue = value;
			}
		}

		public string WindowTitle {
			get {
				return this.Window.Title;
			}
			set {
				this.Window.Title = value;
			}
		}

		public ButtonTypes MessageBoxButtons {
			get {
				return this.currentButtons;
			}
			set {
				currentButtons = value;
				// Flag test example: Okay|Cancel shows both buttons, while Okay alone hides Cancel
				// and moves OK into Cancel's place.
				cancelButton.Hidden = (currentButtons & ButtonTypes.Cancel) == 0;
				okButton.Hidden = (currentButtons & ButtonTypes.Okay) == 0;

				if (!okButton.Hidden)
				{
					// OK's frame is captured before SetButtonsPostions can move it.
					// SaveOkButtonPosition records it only once, so a moved position is never
					// saved.
					SaveOkButtonPosition();
				}

				SetButtonsPostions();
			}
		}

		/// <summary>
		/// Null until a button is clicked or a modal close defaults it. Nothing here resets it
		/// between showings.
		/// </summary>
		public ButtonTypes? DialogResult {
			get ;
			private set;
		}

		#endregion

		public void ShowProgressWindow()
		{
			// The WillClose handler is not attached on the non-modal path, so closing this window
			// leaves DialogResult unchanged.
			this.isModal = false;
			if (!this.Window.IsVisible) {
				this.ShowWindow (this);

				if (this.IsWindowLoaded) {
					this.Window.MakeKeyAndOrderFront (this);
					this.Window.ReleasedWhenClosed = true;
				} else {
					Logger.Error("Progress window is not loaded yet.");
				}
			}
		}

		public void ShowModalProgressWindow()
		{
			this.isModal = true;

			this.Window.ContentView.AutoresizesSubviews = true;
			this.Window.ContentView.AutoresizingMask = NSViewResizingMask.WidthSizable;

			// Attached on each modal show and removed inside the handler, so each modal close runs
			// the handler once.
			this.Window.WillClose += this.OnWindowBeforeClose;
			this.Window.ReleasedWhenClosed = true;
			// Blocks here until OnWindowBeforeClose calls StopModal.
			NSApplication.SharedApplication.RunModalForWindow (this.Window);
		}

		public void CloseProgressWindow()
		{
			if (this.Window.IsVisible) {
				this.Window.Close ();
			}
		}

		#region private methods

		private void Initialize ()
		{
			this.currentButtons = ButtonTypes.Cancel;
		}

		private void OnWindowBeforeClose(object sender, EventArgs e)
		{
			if (this.isModal)
			{
				if (!this.DialogResult.HasValue)
				{
					this.DialogResult = ButtonTypes.Cancel;
				}
				
				this.Window.WillClose -= this.OnWindowBeforeClose;
				NSApplication.SharedApplication.StopModal();
			}
		}

		private void SetButtonsPostions()
		{
			if (this.cancelButton.Hidden)
			{
				this.okButton.SetFrameOrigin(this.cancelButton.Frame.Location);
			}
			else
			{
				this.okButton.SetFrameOrigin(this.okayButtonInitialFrame.Location);
			}
		}

		private void SaveOkButtonPosition()
		{
			// Empty serves as the "not yet saved" marker for the OK button's original frame.
			if (this.okayButtonInitialFrame == CGRect.Empty)
			{
				this.okayButtonInitialFrame = new CGRect(
					this.okButton.Frame.X,
					this.okButton.Frame.Y,
					this.okButton.Frame.Width,
					this.okButton.Frame.Height);
			}
		}
		#endregion

	}
}
