/*
 * Builds an HTTP Basic Authorization value from a user name and password that are checked for null
 * at construction.
 */
using System;
using System.Net;
using System.Text;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Authentication
{
    public class BasicAuthentication : IAuthentication
    {
        private readonly NetworkCredential credentials;

        public BasicAuthentication(NetworkCredential credentials)
        {
            Guard.NotNull(credentials, "credentials");

            this.credentials = credentials;
        }

        public string GetHeader()
        {
            // The user name and password are joined with a colon, UTF-8 encoded and then Base64
            // encoded. For user a and password b the result is "Basic " plus the Base64 of "a:b".
            // A null password adds nothing, because string concatenation treats null as empty.
            return
                string.Format(
                    "Basic {0}",
                    Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(credentials.UserName + ":" + credentials.Password)));
        }
    }
}
