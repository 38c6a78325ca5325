/*
 * Maps HTTP status codes for the login page: 403 Forbidden becomes an authorization error and any
 * other code a generic error. Only 200, 302 and 303 count as successful.
 */
using System.Net;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Common.UI.UnifiedLogin;

namespace Sync.Desktop.Mac.UnifiedLogin
{
    internal static class HttpStatusCodeExtensions
    {
        public static LoginViewError ToLoginViewError(this HttpStatusCode code)
        {
            return code == HttpStatusCode.Forbidden ? LoginViewError.AuthorizationError : LoginViewError.GenericError;
        }

        public static bool IsSuccessful(this HttpStatusCode code)
        {
            return code.IsOneOf(HttpStatusCode.OK, HttpStatusCode.Found, HttpStatusCode.SeeOther);
        }
    }
}
