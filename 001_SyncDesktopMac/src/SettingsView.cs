using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Sync.Desktop.Mac
{
	[Register("SettingsView")]
	public class SettingsView : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public SettingsView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SettingsView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}

		#endregion
}
}
