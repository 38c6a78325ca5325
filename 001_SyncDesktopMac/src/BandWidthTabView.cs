/*
 * Backs the bandwidth tab's view; both native construction paths, by handle and by nib decoding,
 * call Initialize, so any setup placed there runs either way.
 */
using System;
using AppKit;
using Foundation;

namespace Sync.Desktop.Mac
{
    public partial class BandWidthTabView : NSView
    {
        public BandWidthTabView(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public BandWidthTabView(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        private void Initialize()
        {
        }
    }
}
