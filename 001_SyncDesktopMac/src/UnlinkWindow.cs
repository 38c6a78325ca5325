/*
 * Registers the NSWindow subclass that is loaded from the UnlinkWindow nib; its two constructors
 * serve creation from a native handle and from a coder, and AwakeFromNib only calls the base.
 */
namespace Sync.Desktop.Mac
{
    using System;

    using AppKit;

    using Sync.Common.Contracts;
    using Desktop.Common.UI;
    using Desktop.Common.UI.Dialogs;
    
    using Core.Application;

    using Foundation;
    
    [Register ("UnlinkWindow")]
    public class UnlinkWindow : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public UnlinkWindow (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
		public UnlinkWindow (NSCoder coder) : base (coder)
		{
		}

		#endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
