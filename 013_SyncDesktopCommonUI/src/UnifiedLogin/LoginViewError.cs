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
		DisallowedCertificateError,
		GenericError,
		LoginError,
		PartialAuthorizationFailed,
		PresenceConnectionError,

		// Other name the callers use
		CredentialsRejected = InvalidCredentials,
		NotConnectedToInternetError = NetworkConnectionFailed,
		UnexpectedError = Unknown
	}
}
