using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;

namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public static class RequestHelpers
    {
        /// <summary>
        /// Builds "name=value&amp;..." from the parameters, URL-encoding names and values.
        /// </summary>
        public static string ToQueryString(IEnumerable<NameValue> parameters)
        {
            return string.Join("&", parameters.Select(p => HttpUtility.UrlEncode(p.Name) + "=" + HttpUtility.UrlEncode(Convert.ToString(p.Value))));
        }

        /// <summary>
        /// Encodes each segment of a server path for use in a URI, e.g. "/a b/c" gives "/a%20b/c".
        /// </summary>
        public static string EncodeServerPath(ServerPath path)
        {
            return string.Join("/", path.ToString().Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// Reads the X-Error-Code header; null when the response has none.
        /// </summary>
        public static StorageServiceErrorCode? ParseErrorCode(HttpWebResponseWrapper httpResponse)
        {
            string errorCodeString = httpResponse == null ? null : httpResponse.Headers[CustomHttpHeader.ErrorCode];
            if (string.IsNullOrEmpty(errorCodeString))
            {
                return null;
            }

            StorageServiceErrorCode errorCode;
            return Enum.TryParse(errorCodeString, true, out errorCode) ? errorCode : StorageServiceErrorCode.UnrecognizedError;
        }

        public static ServiceException CreateServiceException(WebException exception, HttpStatusCode statusCode, HttpWebResponseWrapper httpResponse)
        {
            string errorCodeString = httpResponse == null ? null : httpResponse.Headers[CustomHttpHeader.ErrorCode];
            string errorMessage = httpResponse == null ? null : httpResponse.Headers[CustomHttpHeader.ErrorMessage];

            if (string.IsNullOrEmpty(errorCodeString))
            {
                return new StorageServiceException(statusCode, StorageServiceErrorCode.UnrecognizedError, errorMessage, exception);
            }

            return new StorageServiceException(statusCode, errorCodeString, errorMessage, exception);
        }

        /// <summary>
        /// Reads the X-Revision header; 0 when the response has none.
        /// </summary>
        public static long GetRevisionFromHeaders(WebHeaderCollection headers)
        {
            string revision = headers[CustomHttpHeader.Revision];
            return string.IsNullOrEmpty(revision) ? 0 : long.Parse(revision);
        }
    }
}
