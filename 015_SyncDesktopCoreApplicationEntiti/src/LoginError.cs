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
        CredentialsRejected,
        ServerUnavailableOrNotFound,
        SslCertificateValidationFailedError
    }
}
