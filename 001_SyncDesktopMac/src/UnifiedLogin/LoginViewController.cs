/*
 * Hosts the login web page. Built with the login window controller, it creates navigation and UI
 * delegates that send web view events to that controller, and AwakeFromNib attaches them to the
 * nib's web view. Setting Session to a new value replaces the web view with a fresh one, rewired
 * to the same delegates. NavigateToUrl loads pages without the local cache.
 */
using System;
using Foundation;
using AppKit;
using Sync.Common.Contracts;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Common.UI.UnifiedLogin;
using WebKit;

namespace Sync.Desktop.Mac.UnifiedLogin
{
    [Register ("LoginViewController")]
    public class LoginViewController : NSViewController
    {
        /// <summary>
        /// Passed to the request in seconds, so a page load times out after 5.0 seconds.
        /// </summary>
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);

        #region Overriden Methods

        public LoginViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        // Shared initialization code
        [Export("initWithCoder:")]
        public LoginViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Only the constructor taking the window controller creates the delegates; a
            // controller built from a handle or coder assigns null here.
            loginPageView.UIDelegate = loginViewUIDelegate;
            loginPageView.NavigationDelegate = loginViewNavigationDelegate;
        }

        #endregion

        #region Public Methods

        public LoginViewController(UnifiedLoginWindowController unifiedLoginWindowController) : base ("LoginView", NSBundle.MainBundle)
        {
            Guard.NotNull(unifiedLoginWindowController, "unifiedLoginWindowController");

            loginViewUIDelegate = new LoginViewUIDelegate(unifiedLoginWindowController);
            loginViewNavigationDelegate = new LoginViewNavigationDelegate(unifiedLoginWindowController);

            Initialize();
        }

        public new LoginView View
        {
            get { return (LoginView)base.View; }
        }

        public BrowserSession Session
        {
            get { return session; }
            set
            {
                // Assigning the same session does nothing; a different one discards the current
                // web view and its page state.
                if (session != value)
                {
                    session = value;
                    RecreateLoginWebView();
                }
            }
        }

        public void NavigateToUrl(NSUrl url)
        {
            // Cached data is ignored so the login page is always fetched again. The request is
            // built on the caller's thread, and the load is queued on the UI thread.
            var loginpageLoadRequest = new NSUrlRequest(url, NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, RequestTimeout.TotalSeconds);

            UIThreadHelper.ExecuteAsyncOnUIThread(() =>
            {
                loginPageView.LoadRequest(loginpageLoadRequest);
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Must run on the UI thread. The new view takes the old frame and a new configuration, and
        /// gets the same delegates back before it is added to the view.
        /// </summary>
        private void RecreateLoginWebView()
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            var frame = loginPageView.Frame;
            loginPageView.RemoveFromSuperview();
            loginPageView.Dispose();
            loginPageView = new LoginWkWebView(frame, new WKWebViewConfiguration());
            loginPageView.NavigationDelegate = loginViewNavigationDelegate;
            loginPageView.UIDelegate = loginViewUIDelegate;
            View.AddSubview(loginPageView);
        }

        #endregion

        #region Members

        [Outlet]
	    WKWebView loginPageView { get; set; }

        LoginViewNavigationDelegate loginViewNavigationDelegate;
        LoginViewUIDelegate loginViewUIDelegate;       
        BrowserSession session;

        #endregion

        #region Setup

        void Initialize()
        {
        }

        /// <summary>
        /// Disposes both web view delegates and clears them, so a repeat call does nothing.
        /// </summary>
        void ReleaseWebViewDelegates()
        {
            if (loginViewNavigationDelegate != null)
            {
                loginViewNavigationDelegate.Dispose();
                loginViewNavigationDelegate = null;
            }

            if (loginViewUIDelegate != null)
            {
                loginViewUIDelegate.Dispose();
                loginViewUIDelegate = null;
            }
        }

        void ReleaseDesignerOutlets()
        {
            if (loginPageView != null)
            {
                loginPageView.Dispose();
                loginPageView = null;
            }

            ReleaseWebViewDelegates();
        }

        #endregion
    }
}
