/*
 * Defines a view class registered under the Objective-C name TopLevelFolderView. Both native
 * constructors call an empty Initialize hook, and it has an empty ReleaseDesignerOutlets.
 */
using System;

using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register("TopLevelFolderView")]
    public class TopLevelFolderView : NSView
    {
        public TopLevelFolderView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TopLevelFolderView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
