namespace Sync.Desktop.Common.UI.UnifiedLogin
{
	/// <summary>
	/// The errors that the login view shows.
	/// </summary>
	public enum LoginViewError
	{
		Unknown,
		NetworkConnectionFailed,
		ServiceUnavailable,
		InvalidCredentials,
		InternetExplorer11OrHigherRequired,
		FileServerSyncDisabled,
		AuthorizationError,
		CredentialsRejected,
		DisallowedCertificateError,
		GenericError,
		LoginError,
		NotConnectedToInternetError,
		PartialAuthorizationFailed,
		PresenceConnectionError,
		UnexpectedError
	}
}
