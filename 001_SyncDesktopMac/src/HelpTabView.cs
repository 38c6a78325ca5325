/*
 * Registers an NSView subclass named HelpTabView with the Objective-C runtime so nibs can create
 * it; both constructors call an empty Initialize.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using NLog;


namespace Sync.Desktop.Mac {
	[Register ("HelpTabView")]
	public partial class HelpTabView : NSView 
    {
        public HelpTabView(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        
		[Export ("initWithCoder:")]
		public HelpTabView(NSCoder coder) : base(coder) 
        {
			Initialize ();
		}
        
        private void Initialize() 
        {
		}
	}
}
