/*
 * Error code strings shared by the service clients. Each value is const, so the compiler copies it
 * into every assembly that uses it, and changing one means rebuilding those assemblies.
 */
namespace Sync.Common.ServiceClients.Common
{
    public static class ServiceErrorCodes
    {
        public const string AuthRequiredErrorCode = "AuthRequired";
        public const string ForbiddenErrorCode = "Forbidden";
        public const string NotFoundErrorCode = "NotFound";
        public const string AlreadyExistsErrorCode = "AlreadyExists";
        public const string WipeRequestedErrorCode = "WipeRequested";
        public const string FileServerSyncDisabledErrorCode = "FileServerSyncDisabled";
        public const string TokenExpiredErrorCode = "TokenExpired";
    }
}
