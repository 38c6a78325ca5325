/*
 * Custom view registered under the login nib's class name; both constructors call an Initialize
 * hook that currently does nothing.
 */
using Foundation;
using AppKit;

namespace Sync.Desktop.Mac.UnifiedLogin
{
    [Register("LoginView")]
    public class LoginView : NSView
    {
        /// <summary>
        /// Used when the runtime wraps an existing native view instance.
        /// </summary>
        public LoginView(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }
        
        // Called when created from unmanaged code
        // Shared initialization code
        [Export("initWithCoder:")]
        public LoginView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
