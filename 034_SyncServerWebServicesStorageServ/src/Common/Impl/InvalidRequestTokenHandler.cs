using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// Tells the token manager that the server rejected the token a request was sent with.
    /// </summary>
    public class InvalidRequestTokenHandler
    {
        private readonly IAuthTokenManager authTokenManager;

        public InvalidRequestTokenHandler(IAuthTokenManager authTokenManager)
        {
            Guard.NotNull(authTokenManager, "authTokenManager");

            this.authTokenManager = authTokenManager;
        }

        public void HandleInvalidToken(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                authTokenManager.OnTokenRejected(token);
            }
        }
    }
}
