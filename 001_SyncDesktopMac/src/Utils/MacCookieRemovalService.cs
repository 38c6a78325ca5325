/*
 * Deletes the cookies in the shared Foundation cookie storage for each given URI. A null sequence
 * is rejected by Guard.
 */
namespace Sync.Desktop.Mac.Utils {
	using System;
	using System.Collections.Generic;
	using Foundation;
	using NLog;
	using Sync.Common.Contracts;
	using Sync.Desktop.Core.Application;

	public class MacCookieRemovalService: ICookieRemovalService {

		static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public void RemoveCookiesForUrls(IEnumerable<Uri> cookieUris) {
			Guard.NotNull(cookieUris, nameof(cookieUris));

			try {
				var cookiesStorage = NSHttpCookieStorage.SharedStorage;

				foreach (var requestedUri in cookieUris) {
					// GetLeftPart(UriPartial.Path) keeps the scheme, authority and path and drops
					// the query and fragment before the cookies are looked up.
					var baseUri = new Uri(requestedUri.GetLeftPart(UriPartial.Path));
					var baseUrl = NSUrl.FromString(baseUri.ToString());

					var cookiesForBaseUrl = cookiesStorage.CookiesForUrl(baseUrl);
					Logger.Info("{0} cookies detected for host {1}", cookiesForBaseUrl.Length, baseUri);
					foreach (var cookie in cookiesForBaseUrl) {
						Logger.Info("Deleting cookie {0}", cookie.Name);
						// A failed deletion is logged and the loop moves on to the next cookie.
						// Any other exception ends processing of all remaining URIs and is only
						// logged.
						try {
							cookiesStorage.DeleteCookie(cookie);
						}
						catch (Exception e) {
							Logger.Error(e, "Failed to delete cookie {0}", cookie.Name);
						}
					}
				}
			}
			catch (Exception ex) {
				Logger.Error(ex, "Failed to delete cookies for login process.");
			}
		}
	}
}
