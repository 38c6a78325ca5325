/*
 * Error codes for batch delete results.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    public enum BatchDeleteErrorCode
    {
        /// <summary>
        /// Because this is the first member, it has value 0 and is the enum's default.
        /// </summary>
        UnrecognizedError,
        Internal,
        Forbidden,
        BadRequest,
        InvalidHeader,
        InvalidDataFormat,
        NotFound,
        FolderNotEmpty
    }
}
