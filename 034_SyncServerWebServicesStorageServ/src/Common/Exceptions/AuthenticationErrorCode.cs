namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    /// <summary>
    /// The authentication error code.
    /// </summary>
    public enum AuthenticationErrorCode
    {
        InvalidCredentials,
        ServiceNotEnabled,
        InvalidPassword,
        PasswordChanged
    }
}
