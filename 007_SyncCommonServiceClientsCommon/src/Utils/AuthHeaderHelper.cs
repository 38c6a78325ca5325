/*
 * Builds Authorization header values: Basic joins user and password with a colon and encodes them
 * as UTF-8 then Base64, while Bearer passes the token as given.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Common.Utils
{
    public static class AuthHeaderHelper
    {
        public static AuthenticationHeaderValue CreateBasicAuthHeader(NetworkCredential credentials)
        {
            Guard.NotNull(credentials, "credentials");

            // Example: user a and password b give 'a:b', which encodes to YTpi.
            var userAndPassword = string.Format("{0}:{1}", credentials.UserName, credentials.Password);

            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userAndPassword)));
        }

        public static AuthenticationHeaderValue CreateBearerAuthHeader(string token)
        {
            Guard.NotNullOrEmpty(token, "token");

            return new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
