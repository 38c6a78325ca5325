/*
 * Sends the login page's WebKit navigation events to the window controller. Load failures,
 * non-success HTTP responses and finished loads are reported to it. Each navigation request is
 * offered to the controller first, which can claim the URL and stop the load. Both decision
 * methods call their handler exactly once, as WebKit requires.
 */
using System;
using System.Net;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Foundation;
using WebKit;

namespace Sync.Desktop.Mac.UnifiedLogin
{
    public class LoginViewNavigationDelegate : WKNavigationDelegate
    {
        private readonly UnifiedLoginWindowController unifiedLoginWindowController;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public LoginViewNavigationDelegate(UnifiedLoginWindowController unifiedLoginWindowController)
        {
            Guard.NotNull(unifiedLoginWindowController, "unifiedLoginWindowController");

            this.unifiedLoginWindowController = unifiedLoginWindowController;
        }

        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            unifiedLoginWindowController.ProcessNavigationError(error);
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            unifiedLoginWindowController.ProcessNavigationError(error);
        }

        /// <summary>
        /// Responses that are not HTTP are always allowed. For example, a 403 is reported to the
        /// controller and the response is cancelled, while a 302 passes through.
        /// </summary>
        public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
        {
            var navigationResponsePolicy = WKNavigationResponsePolicy.Allow;
            var httpResponse = navigationResponse.Response as NSHttpUrlResponse;
            if (httpResponse != null)
            {
                // The native status code is converted to int so it can be cast to HttpStatusCode.
                var statusCode = (HttpStatusCode)Convert.ToInt32(httpResponse.StatusCode);
                if (!statusCode.IsSuccessful())
                {
                    unifiedLoginWindowController.ProcessResponseErrorCode(statusCode);
                    navigationResponsePolicy = WKNavigationResponsePolicy.Cancel;
                }
            }

            decisionHandler(navigationResponsePolicy);
        }

        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            var url = new Uri(navigationAction.Request.Url.ToString());
            // When the controller reports it handled the URL, the web view must not load it, so
            // the navigation is cancelled.
            decisionHandler(unifiedLoginWindowController.ProcessRedirectUri(url) ? WKNavigationActionPolicy.Cancel : WKNavigationActionPolicy.Allow);
        }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            unifiedLoginWindowController.FinishedWebPageLoad();
        }
    }
}
