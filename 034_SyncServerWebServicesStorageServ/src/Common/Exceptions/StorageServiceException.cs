/*
 * Exception for failed storage service calls, carrying the HTTP status, an error code string and a
 * number derived from it. The constructor chain fills in defaults: no arguments means 500 with
 * Internal, and a status alone means Internal. An enum code uses its own int value. A raw string
 * is matched to the enum ignoring case, and an unknown string gets a number hashed from the
 * string.
 */
using System;
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    /// <summary>
    /// The Storage service exception.
    /// </summary>
    public class StorageServiceException : ServiceException<StorageServiceErrorCode>
    {
        public StorageServiceException()
            : this(HttpStatusCode.InternalServerError)
        {
        }

        public StorageServiceException(HttpStatusCode httpStatusCode)
            : this(httpStatusCode, StorageServiceErrorCode.Internal)
        {
        }

        public StorageServiceException(HttpStatusCode httpStatusCode, StorageServiceErrorCode errorCode)
            : this(httpStatusCode, errorCode, null)
        {
        }

        public StorageServiceException(HttpStatusCode httpStatusCode, StorageServiceErrorCode errorCode, string additionalMessage)
            : this(httpStatusCode, errorCode, additionalMessage, null)
        {
        }

        public StorageServiceException(HttpStatusCode httpStatusCode, StorageServiceErrorCode errorCode, string additionalMessage, Exception innerException)
            : base(httpStatusCode, errorCode.ToString(), (int)errorCode, additionalMessage, innerException)
        {
        }

        public StorageServiceException(HttpStatusCode httpStatusCode, string errorCodeString, string additionalMessage, Exception innerException)
            : base(httpStatusCode, errorCodeString, GetErrorHashCode(errorCodeString), additionalMessage, innerException)
        {
        }

        /// <summary>
        /// Example: "notfound" parses to NotFound and returns 13, its position. Enum.TryParse also
        /// accepts numeric strings, so "5" returns 5.
        /// </summary>
        private static int GetErrorHashCode(string errorCodeString)
        {
            if (!string.IsNullOrEmpty(errorCodeString))
            {
                StorageServiceErrorCode knownError;
                if (Enum.TryParse(errorCodeString, true, out knownError))
                {
                    return (int)knownError;
                }
                var hash = errorCodeString.GetHashCode();
                // The low 24 bits of the hash are XORed with its top 8 bits. For a hash of
                // 0x12345678 the result is 0x345678 ^ 0x12 = 0x34566A. The shift keeps the sign,
                // so a negative hash gives a negative number.
                return (hash & 0xFFFFFF) ^ (hash >> 24);
            }
            // Null or empty strings give 0, the same number as UnrecognizedError.
            return 0;
        }
    }
}
