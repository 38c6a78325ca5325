/*
 * Registers a plain AppKit view for the account tab's nib, and both native construction paths call
 * the empty Initialize.
 */
namespace Sync.Desktop.Mac
{
    using System;

    using Foundation;

    using AppKit;
    using Sync.Desktop.Resources;
    
    [Register ("AccountTabView")]
    public class AccountTabView : NSView
	{
		public AccountTabView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public AccountTabView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
