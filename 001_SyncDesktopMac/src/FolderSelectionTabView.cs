/*
 * Plain NSView subclass registered with the Objective-C runtime, so nib files can instantiate it
 * by name.
 */
using System;
using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register ("FolderSelectionTabView")]
    public class FolderSelectionTabView : NSView
    {
        public FolderSelectionTabView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public FolderSelectionTabView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
    }
}
