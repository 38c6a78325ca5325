/*
 * Builds a Bearer Authorization value from an existing token; a null or empty token is rejected at
 * construction.
 */
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.Common.Authentication
{
    public class TokenAuthentication : IAuthentication
    {
        private readonly string token;

        public TokenAuthentication(string token)
        {
            Guard.NotNullOrEmpty(token, "token");

            this.token = token;
        }

        public string GetHeader()
        {
            return string.Format("Bearer {0}", token);
        }
    }
}
