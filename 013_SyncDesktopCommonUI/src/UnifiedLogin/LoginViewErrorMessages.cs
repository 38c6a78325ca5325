/*
 * Gives each LoginViewError a short title and a longer help line, both as extension methods.
 * Unknown has texts of its own, and any value without a case, such as one added later, gets a
 * separate pair of generic texts.
 */
namespace Sync.Desktop.Common.UI.UnifiedLogin
{
	public static class LoginViewErrorMessages
	{
		/// <summary>
		/// Short title for the error; a value with no case gets "Unknown error".
		/// </summary>
		public static string GetMessage(this LoginViewError loginViewError)
		{
			switch (loginViewError)
			{
				case LoginViewError.NetworkConnectionFailed:
					return "No connection detected";
				case LoginViewError.ServiceUnavailable:
					return "Service unavailable";
				case LoginViewError.InvalidCredentials:
					return "Unauthorized";
				case LoginViewError.InternetExplorer11OrHigherRequired:
					return "Internet Explorer update required";
				case LoginViewError.FileServerSyncDisabled:
					return "File Server feature is disabled";
				case LoginViewError.Unknown:
					return "An error occured while login";
				default:
					return "Unknown error";
			}
		}

		/// <summary>
		/// Help line that pairs with GetMessage for each value; a value with no case gets a generic
		/// retry message.
		/// </summary>
		public static string GetHelpMessage(this LoginViewError loginViewError)
		{
			switch (loginViewError)
			{
				case LoginViewError.NetworkConnectionFailed:
					return "Please check your internet connection and try again";
				case LoginViewError.ServiceUnavailable:
					return "We are aware of the situation and normal service should be resumed shortly";
				case LoginViewError.InvalidCredentials:
					return "You have not been given access to this service. Please contact your administrator for assistance";
				case LoginViewError.InternetExplorer11OrHigherRequired:
					return "It's required to have Internet Explorer 11 or newer installed. Please update your Internet Explorer and restart the application.";
				case LoginViewError.FileServerSyncDisabled:
					return "Login was successful but File Server feature is unavailable for the specified user. Please try again with different credentials.";
				case LoginViewError.Unknown:
					return "Please, try again later";
				default:
					return "Service temporarily unavailable. Please, try again later.";
			}
		}
	}
}
