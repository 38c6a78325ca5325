/*
 * Defines a window class registered with the Objective-C runtime so archived interface files can
 * create it. It adds nothing beyond passing construction and AwakeFromNib on to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register("InitialSetupViewContainerWindow")]
    public class InitialSetupViewContainerWindow : NSWindow
    {
        public InitialSetupViewContainerWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public InitialSetupViewContainerWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
