// Stands in for Xamarin.Mac's WebKit: WKWebView loads a page over HTTP and follows its redirects as a browser
// would, asking the navigation delegate's DecidePolicy for each request and for the final response, on the main thread.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	public enum WKNavigationActionPolicy
	{
		Cancel,
		Allow,
	}

	public enum WKNavigationResponsePolicy
	{
		Cancel,
		Allow,
	}

	// Of the older WebView's events; the code names the type in a handler that nothing subscribes.
	public class WebFrameEventArgs : EventArgs
	{
	}

	public class WKWebViewConfiguration : NSObject
	{
	}

	public class WKWindowFeatures : NSObject
	{
	}

	public class WKNavigation : NSObject
	{
	}

	public class WKNavigationAction : NSObject
	{
		public WKNavigationAction(NSUrlRequest request) { Request = request; }
		public NSUrlRequest Request { get; }
	}

	public class WKNavigationResponse : NSObject
	{
		public WKNavigationResponse(NSUrlResponse response) { Response = response; }
		public NSUrlResponse Response { get; }
	}

	public class WKNavigationDelegate : NSObject
	{
		public virtual void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler) => decisionHandler(WKNavigationActionPolicy.Allow);
		public virtual void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler) => decisionHandler(WKNavigationResponsePolicy.Allow);
		public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }
	}

	public class WKUIDelegate : NSObject
	{
		public virtual WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) => null;
	}

	public class WKWebView : NSView
	{
		const int MaxRedirects = 20;

		public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame) { Configuration = configuration; }
		public WKWebView(NSCoder coder) : base(coder) { Configuration = new WKWebViewConfiguration(); }
		protected internal WKWebView(IntPtr handle) : base(handle) { Configuration = new WKWebViewConfiguration(); }
		protected WKWebView(NSObjectFlag t) : base(t) { Configuration = new WKWebViewConfiguration(); }

		public WKWebViewConfiguration Configuration { get; }
		public WKNavigationDelegate NavigationDelegate { get; set; }
		public WKUIDelegate UIDelegate { get; set; }
		public NSUrl Url { get; private set; }
		public string Content { get; private set; }

		public virtual void WillOpenMenu(NSMenu menu, NSEvent theEvent) { }

		public WKNavigation LoadRequest(NSUrlRequest request)
		{
			var navigation = new WKNavigation();
			Task.Run(() => Navigate(request, navigation));
			return navigation;
		}

		async Task Navigate(NSUrlRequest request, WKNavigation navigation)
		{
			try
			{
				await Follow(request, navigation).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// A delegate's exception surfaces on the main thread, as the host's would.
				BeginInvokeOnMainThread(() => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw());
			}
		}

		async Task Follow(NSUrlRequest request, WKNavigation navigation)
		{
			var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = NSHttpCookieStorage.SharedStorage.Container };
			using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(request.TimeoutInterval) })
			{
				var url = request.Url;
				for (var redirects = 0; ; redirects++)
				{
					var actionPolicy = WKNavigationActionPolicy.Allow;
					var action = new WKNavigationAction(redirects == 0 ? request : new NSUrlRequest(url));
					// The policy is read as soon as the delegate returns, so a handler called
					// later, from another thread or callback, leaves Allow in force. WebKit
					// instead holds the navigation until the handler is called.
					InvokeOnMainThread(() => NavigationDelegate?.DecidePolicy(this, action, p => actionPolicy = p));
					if (actionPolicy == WKNavigationActionPolicy.Cancel)
					{
						return;
					}
					HttpResponseMessage response;
					try
					{
						// Each hop is a plain GET of the URL alone, so the request's method,
						// headers and body are not sent, unlike WebKit, which sends the request as
						// built.
						response = await client.GetAsync(url.AbsoluteString).ConfigureAwait(false);
					}
					catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
					{
						var code = e is TaskCanceledException ? NSUrlError.TimedOut : e.InnerException is WebException w && w.Status == WebExceptionStatus.NameResolutionFailure ? NSUrlError.CannotFindHost : NSUrlError.CannotConnectToHost;
						InvokeOnMainThread(() => NavigationDelegate?.DidFailProvisionalNavigation(this, navigation, new NSError(NSError.NSUrlErrorDomain, (int)code)));
						return;
					}
					using (response)
					{
						var location = response.Headers.Location;
						if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && location != null)
						{
							if (redirects == MaxRedirects)
							{
								InvokeOnMainThread(() => NavigationDelegate?.DidFailProvisionalNavigation(this, navigation, new NSError(NSError.NSUrlErrorDomain, (int)NSUrlError.HTTPTooManyRedirects)));
								return;
							}
							url = new NSUrl(new Uri(new Uri(url.AbsoluteString), location).AbsoluteUri);
							continue;
						}
						var responsePolicy = WKNavigationResponsePolicy.Allow;
						var navigationResponse = new WKNavigationResponse(new NSHttpUrlResponse(url, (int)response.StatusCode));
						InvokeOnMainThread(() => NavigationDelegate?.DecidePolicy(this, navigationResponse, p => responsePolicy = p));
						if (responsePolicy == WKNavigationResponsePolicy.Cancel)
						{
							return;
						}
						var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						InvokeOnMainThread(() =>
						{
							Url = url;
							Content = content;
							NavigationDelegate?.DidFinishNavigation(this, navigation);
						});
						return;
					}
				}
			}
		}
	}
}
