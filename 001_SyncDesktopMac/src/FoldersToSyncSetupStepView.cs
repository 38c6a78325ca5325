/*
 * Defines a view class registered under the Objective-C name FoldersToSyncSetupStepView. Its two
 * native constructors, for wrapping a handle or decoding from an archive, both call an empty
 * Initialize hook.
 */
using System;

using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register("FoldersToSyncSetupStepView")]
    public class FoldersToSyncSetupStepView : NSView
    {
        public FoldersToSyncSetupStepView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FoldersToSyncSetupStepView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }
    }
}
