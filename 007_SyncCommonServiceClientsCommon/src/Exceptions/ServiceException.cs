using System;
using System.Net;

namespace Sync.Common.ServiceClients.Common.Exceptions
{
    /// <summary>
    /// A call the service refused: the status code and the service's error code (may be null).
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string errorCode, string message)
            : base(message)
        {
            this.StatusCode = statusCode;
            this.ErrorCode = errorCode;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public string ErrorCode { get; private set; }
    }
}
