/*
 * Checks that a response carries a needed header, given either as a custom name or as a standard
 * HttpResponseHeader. A missing header becomes a StorageServiceException with status
 * InternalServerError and code Internal.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl
{
    using System.Net;

    using Sync.Common.Contracts;
    using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;

    internal static class StorageServiceClientUtils
    {
        public static void RequireHeader(string headerName, WebHeaderCollection headers)
        {
            Guard.NotNull(headers, "headers");
            Guard.NotNullOrEmpty(headerName, "headerName");

            // Only a null lookup, meaning the header is absent, throws.
            if (headers[ headerName ] == null)
            {
                throw new StorageServiceException(
                    HttpStatusCode.InternalServerError, StorageServiceErrorCode.Internal, 
                    string.Format("Required header '{0}' is absent.", headerName));
            }
        }

        /// <summary>
        /// This overload does not check the name, because an enum value cannot be null.
        /// </summary>
        public static void RequireHeader(HttpResponseHeader headerName, WebHeaderCollection headers)
        {
            Guard.NotNull(headers, "headers");

            if (headers[ headerName ] == null)
            {
                throw new StorageServiceException(
                    HttpStatusCode.InternalServerError, StorageServiceErrorCode.Internal,
                    string.Format("Required header '{0}' is absent.", headerName));
            }
        }
    }
}
