/*
 * Handles WebKit requests to open a new window from the login page. It marks the request on the
 * login window controller and keeps the navigation inside the existing web view.
 */
namespace Sync.Desktop.Mac {
	using AppKit;
	using Foundation;
	using WebKit;
	using Sync.Common.Contracts;

	public class LoginViewUIDelegate : WKUIDelegate {
		readonly UnifiedLoginWindowController unifiedLoginWindowController;
		
		public LoginViewUIDelegate(UnifiedLoginWindowController unifiedLoginWindowController) {
			Guard.NotNull(unifiedLoginWindowController, nameof(unifiedLoginWindowController));

			this.unifiedLoginWindowController = unifiedLoginWindowController;
		}

		public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration,
			WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) {
            // Setting the flag first makes the controller's ProcessRedirectUri treat the next URI
            // it receives as a new-window request. Returning null means WebKit gets no new web
            // view.
            unifiedLoginWindowController.RegisterNewViewRequest ();
            webView.LoadRequest (navigationAction.Request);
            
            return null;
		}
	}
}
