using System;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    /// <summary>
    /// The service refused the credentials or the token of a request (401).
    /// </summary>
    public class AuthenticationException : ServiceException<AuthenticationErrorCode>
    {
        public AuthenticationException(AuthenticationErrorCode errorCode)
            : base(HttpStatusCode.Unauthorized, errorCode)
        {
        }

        public AuthenticationException(AuthenticationErrorCode errorCode, string additionalMessage, Exception innerException)
            : base(HttpStatusCode.Unauthorized, errorCode, additionalMessage, innerException)
        {
        }
    }
}
