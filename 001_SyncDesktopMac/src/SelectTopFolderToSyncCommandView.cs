using System;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;

namespace Sync.Desktop.Mac
{
	[Register("SelectTopFolderToSyncCommandView")]
	public class SelectTopFolderToSyncCommandView : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public SelectTopFolderToSyncCommandView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SelectTopFolderToSyncCommandView (NSCoder coder) : base (coder)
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
