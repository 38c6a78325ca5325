/*
 * Defines a view class registered under the Objective-C name SetupStepListItemView. Both native
 * constructors call an empty shared Initialize hook.
 */
using System;

using Foundation;
using AppKit;

namespace Sync.Desktop.Mac
{
    [Register("SetupStepListItemView")]
    public class SetupStepListItemView : NSView
    {
        public SetupStepListItemView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SetupStepListItemView(NSCoder coder)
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
