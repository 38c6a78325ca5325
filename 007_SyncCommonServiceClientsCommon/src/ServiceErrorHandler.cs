/*
 * Sits outermost in the handler chain that ServiceClientBase builds; successful responses pass
 * through unchanged, and any other status throws instead of returning, so callers see a faulted
 * task rather than an error response. CreateException is virtual so derived handlers can map
 * further codes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.Common.Utils;

namespace Sync.Common.ServiceClients.Common
{
    /// <summary>
    /// Turns an unsuccessful response into the exception that matches its error code
    /// (header X-Error-Code) or, without a known code, its status code.
    /// </summary>
    public class ServiceErrorHandler : DelegatingHandler
    {
        private const string ErrorCodeHeader = "X-Error-Code";
        private const string ErrorMessageHeader = "X-Error-Message";

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // The response itself is not returned, so callers learn of the failure only
                // through the exception's status, error code and message.
                throw CreateException(response);
            }

            return response;
        }

        protected virtual Exception CreateException(HttpResponseMessage response)
        {
            var statusCode = response.StatusCode;
            var errorCode = response.GetHeaderValue(ErrorCodeHeader);
            // Example: without X-Error-Message, a 404 on GET users/1 gives the message 'GET
            // <request URI> failed: 404 Not Found'.
            var message = response.GetHeaderValue(ErrorMessageHeader) ??
                string.Format("{0} {1} failed: {2} {3}", response.RequestMessage.Method, response.RequestMessage.RequestUri, (int)statusCode, response.ReasonPhrase);

            // Error codes are checked first, so a known code wins over the status: a 400 response
            // carrying the not-found code becomes NotFoundException. A null or unknown code falls
            // through to the status switch.
            switch (errorCode)
            {
                case ServiceErrorCodes.AuthRequiredErrorCode:
                case ServiceErrorCodes.TokenExpiredErrorCode:
                    return new AuthenticationException(statusCode, errorCode, message);
                case ServiceErrorCodes.NotFoundErrorCode:
                    return new NotFoundException(statusCode, errorCode, message);
                case ServiceErrorCodes.WipeRequestedErrorCode:
                    return new WipeRequestedException(statusCode, errorCode, message);
            }

            // Only 401 and 404 get their own exception types; every other failed status, 5xx
            // included, becomes a plain ServiceException.
            switch (statusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new AuthenticationException(statusCode, errorCode, message);
                case HttpStatusCode.NotFound:
                    return new NotFoundException(statusCode, errorCode, message);
                default:
                    return new ServiceException(statusCode, errorCode, message);
            }
        }
    }
}
