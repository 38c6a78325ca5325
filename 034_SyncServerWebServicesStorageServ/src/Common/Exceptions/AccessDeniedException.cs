/*
 * Represents a 403 Forbidden storage-service failure. Every constructor passes
 * HttpStatusCode.Forbidden to the generic base together with a StorageServiceErrorCode, so only
 * the code, the optional message and the inner exception vary.
 */
using System;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    public class AccessDeniedException : ServiceException<StorageServiceErrorCode>
    {
        /// <summary>
        /// Defaults the code to Forbidden, which is what ParseError uses when a 403 response
        /// carries no error code.
        /// </summary>
        public AccessDeniedException() : this(StorageServiceErrorCode.Forbidden)
        {
        }

        public AccessDeniedException(StorageServiceErrorCode errorCode)
            : base(HttpStatusCode.Forbidden, errorCode)
        {
        }

        public AccessDeniedException(StorageServiceErrorCode errorCode, string additionalMessage)
            : base(HttpStatusCode.Forbidden, errorCode, additionalMessage)
        {
        }

        public AccessDeniedException(StorageServiceErrorCode errorCode, string additionalMessage, Exception innerException) 
            : base(HttpStatusCode.Forbidden, errorCode, additionalMessage, innerException)
        {
        }
    }
}
