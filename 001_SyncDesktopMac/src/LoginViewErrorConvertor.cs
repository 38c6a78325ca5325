/*
 * Turns low-level failures into the LoginViewError values that drive the login screen's error
 * message, help text and image. One overload takes Foundation URL loading error codes and the
 * other takes application login results.
 */
namespace Sync.Desktop.Mac {
	using AppKit;
	using Foundation;
	using LoginViewError =  Sync.Desktop.Common.UI.UnifiedLogin.LoginViewError;
	using Sync.Desktop.Core.Application.Entities;

	public static class LoginViewErrorConvertor {

		/// <summary>
		/// Connection, DNS, host, certificate and decoding failures count as being offline. The
		/// three server-side codes listed first, and every code not listed here, give
		/// UnexpectedError.
		/// </summary>
		public static LoginViewError ToLoginViewError(this NSUrlError errorCode) {
			switch (errorCode) {
				case NSUrlError.CannotLoadFromNetwork:
				case NSUrlError.CannotParseResponse:
				case NSUrlError.BadServerResponse:
					return LoginViewError.UnexpectedError;

					case NSUrlError.ClientCertificateRejected:
					case NSUrlError.CannotDecodeContentData:
					case NSUrlError.CannotDecodeRawData:
					case NSUrlError.NotConnectedToInternet:
					case NSUrlError.DNSLookupFailed:
					case NSUrlError.CannotConnectToHost:
					case NSUrlError.CannotFindHost:
					case NSUrlError.BadURL:
						return LoginViewError.NotConnectedToInternetError;
			}

			return LoginViewError.UnexpectedError;
		}

		/// <summary>
		/// Certificate validation failure gets its own view error. Rejected credentials and failed
		/// authentication share one message, as do unreachable servers and network failures, and
		/// every other result is unexpected.
		/// </summary>
		public static LoginViewError ToLoginViewError(this LoginError loginError) {
			switch (loginError) {
				case LoginError.SslCertificateValidationFailedError:
					return LoginViewError.DisallowedCertificateError;
				case LoginError.CredentialsRejected:
				case LoginError.AuthenticationFailed:
					return LoginViewError.CredentialsRejected;
				case LoginError.ServerUnavailableOrNotFound:
				case LoginError.NetworkFailed:
					return LoginViewError.NotConnectedToInternetError;
				default:
					return LoginViewError.UnexpectedError;
			}
		}
	}
}
