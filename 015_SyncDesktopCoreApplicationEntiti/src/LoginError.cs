namespace Sync.Desktop.Core.Application.Entities
{
    public enum LoginError
    {
        Unknown,
        InvalidCredentials,
        ServerUnavailable,
        FileServerSyncDisabled
    }
}
