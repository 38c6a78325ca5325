using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Sync.Desktop.Mac
{
	[Register("ProgressView")]
	public class ProgressView : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public ProgressView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public ProgressView (NSCoder coder) : base (coder)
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
