/*
 * Contract for storing and invalidating the shared access token, and for the lifetime and
 * renewability of new tokens.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.Common.Authentication
{
    public interface IAuthTokenManager
    {
        TimeSpan TokenExpirationPeriod { get; }

        bool CreateRenewableTokens { get; }

        string CurrentToken { get; }

        void OnTokenObtained(string token);

        void OnTokenRejected(string token);
    }
}
