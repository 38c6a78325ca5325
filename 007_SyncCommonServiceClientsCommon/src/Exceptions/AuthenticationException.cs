using System.Net;

namespace Sync.Common.ServiceClients.Common.Exceptions
{
    /// <summary>
    /// The service refused the credentials or the token.
    /// </summary>
    public class AuthenticationException : ServiceException
    {
        public AuthenticationException(HttpStatusCode statusCode, string errorCode, string message)
            : base(statusCode, errorCode, message)
        {
        }
    }
}
