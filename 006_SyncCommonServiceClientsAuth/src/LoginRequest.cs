using System;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Auth
{
	/// <summary>
	/// Model of data that should be passed to Login request
	/// </summary>
	/// <typeparam name="TCredentials">Type of provided credentials</typeparam>
	public class LoginRequest<TCredentials> where TCredentials : class
	{
		/// <summary>
		/// Constructs an instance of <see cref="LoginRequest{TCredentials}"/> class
		/// </summary>
		/// <param name="credentials">Credentials</param>
		/// <param name="tokenExpirationPeriod">Period when token expires</param>
		/// <param name="createRenewableToken">Indicates that token should/can be renewed</param>
		/// <param name="customizationID">Identifier of customization that is initated the request</param>
		/// <param name="clientID">Identifier of client that is initiated the request</param>
		public LoginRequest(TCredentials credentials, TimeSpan tokenExpirationPeriod, bool createRenewableToken, string customizationID, string clientID)
		{
			// Credentials must be non-null, and the two identifiers must be non-empty, before any
			// field is set. The client builds its Authorization header from Credentials and sends
			// both identifiers to the service.
			Guard.NotNull(credentials, "credentials");
			Guard.NotNullOrEmpty(customizationID, "customizationID");
			Guard.NotNullOrEmpty(clientID, "clientID");

			Credentials = credentials;
			// The period is stored as given. Converting it to the DTO later truncates it to whole
			// seconds, so 90.7 seconds is sent as 90. Negative or zero values are not rejected
			// here.
			TokenExpirationPeriod = tokenExpirationPeriod;
			CreateRenewableToken = createRenewableToken;
			CustomizationID = customizationID;
			ClientID = clientID;
		}

		/// <summary>
		///  Credentials
		/// </summary>
		public TCredentials Credentials { get; private set; }

		/// <summary>
		/// Period when token expires
		/// </summary>
		public TimeSpan TokenExpirationPeriod { get; private set; }

		/// <summary>
		/// Indicates that token should/can be renewed
		/// </summary>
		public bool CreateRenewableToken { get; private set; }

		/// <summary>
		/// Identifier of customization that is initated the request
		/// </summary>
		public string CustomizationID { get; private set; }

		/// <summary>
		/// Identifier of client that is initiated the request
		/// </summary>
		public string ClientID { get; private set; }
	}
}
