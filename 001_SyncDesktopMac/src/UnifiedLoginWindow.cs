/*
 * Native-backed window for the unified login screen; both constructors only forward to NSWindow,
 * and AwakeFromNib adds nothing beyond the base call.
 */
using System;
using AppKit;
using Foundation;

namespace Sync.Desktop.Mac
{
    public partial class UnifiedLoginWindow : NSWindow
    {
        public UnifiedLoginWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public UnifiedLoginWindow (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
