/*
 * Registers an NSView subclass named SettingsTabView with the Objective-C runtime so nibs can
 * create it; both constructors call an empty Initialize.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;


namespace Sync.Desktop.Mac {
	[Register ("SettingsTabView")]
	public partial class SettingsTabView : NSView 
    {
        public SettingsTabView(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        
		[Export ("initWithCoder:")]
		public SettingsTabView(NSCoder coder) : base(coder) 
        {
			Initialize ();
		}
        
        private void Initialize() 
        {
		}
	}
}
