/*
 * Content-Type values that request classes return from their ContentType override; the Json value
 * declares a UTF-8 charset.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// HTTP Request content types.
    /// </summary>
    public static class RequestContentType
    {
        public const string Default = "";
        public const string Json = "application/json; charset=utf-8";
        public const string MultiPartForm = "multipart/form-data";
    }
}
