using System;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.AuthService
{
    public interface IAuthServiceClient
    {
        /// <summary>
        /// Logs in user.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <exception cref="ServiceException"></exception>
        LoginResponse Login(NetworkCredential credentials);

        /// <summary>
        /// Logs in user using a signed increasing in lifetime token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <exception cref="ServiceException"></exception>
        LoginResponse Login(string token);

        string GetAccessCode(TimeSpan expirationPeriod);
    }
}
