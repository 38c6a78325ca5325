/*
 * Plain NSView subclass registered with the Objective-C runtime, so the folder-location nib can
 * create it as the controller's view.
 */
using System;
using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register ("SyncFolderLocationSetupStepView")]
    public class SyncFolderLocationSetupStepView : NSView
    {
        public SyncFolderLocationSetupStepView (IntPtr handle) : base (handle) 
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public SyncFolderLocationSetupStepView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
    }
}
