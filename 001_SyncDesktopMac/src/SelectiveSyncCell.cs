using System;
using System.Linq;

using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
	[Register("SelectiveSyncCell")]
	public class SelectiveSyncCell : NSTableCellView
	{
		#region Constructors

		// Called when created from unmanaged code
		public SelectiveSyncCell (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SelectiveSyncCell (NSCoder coder) : base (coder)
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
