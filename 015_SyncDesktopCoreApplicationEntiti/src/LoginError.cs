/*
 * Reasons a login can fail.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum LoginError
    {
        Unknown,
        InvalidCredentials,
        ServerUnavailable,
        FileServerSyncDisabled,
        AuthenticationFailed,
        NetworkFailed,
        Other,
        SslCertificateValidationFailedError,
        /// <summary>
        /// Explicit 8 and 9 continue the implicit sequence, which already reaches 7 at
        /// SslCertificateValidationFailedError.
        /// </summary>
        CredentialsRejected = 8,
        ServerUnavailableOrNotFound = 9
    }
}
