/*
 * Names of the non-standard X- headers used by the service clients, kept as constants so every
 * request and parser spells them the same way. The strings go on the wire as written, so changing
 * a value changes what the server sees. Renaming a constant does not.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// Custom HTTP headers.
    /// </summary>
    public static class CustomHttpHeader
    {
        public const string ClientID = "X-Client-ID";
        public const string ErrorCode = "X-Error-Code";
        public const string ErrorMessage = "X-Error-Message";
        public const string ForceDelete = "X-Force-Delete";
        public const string RequestID = "X-Request-ID";
        public const string Revision = "X-Revision";
        public const string UploadClientID = "X-Upload-Client-ID";
        public const string UploadFileHash = "X-Upload-SHA256";
        public const string UploadFileHashCondition = "X-If-Upload-SHA256";
        public const string VersionNumber = "X-Version-Number";
        public const string EncryptionSupported = "X-Encryption-Supported";
        public const string Size = "X-Size";
        public const string KeyID = "X-Key-ID";
        public const string RevisionCondition = "X-If-Revision";
    }
}
