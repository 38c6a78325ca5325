using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Auth.Impl.Dtos
{
	/// <summary>
	/// DTO of <see cref="LoginRequest{TCredentials}"/>
	/// </summary>
	public class LoginRequestDto
	{
		/// <summary>
		/// Gets/sets token expiration period in seconds
		/// </summary>
		[JsonProperty(PropertyName = "expires_in")]
		public long TokenExpirationPeriod { get; set; }

		/// <summary>
		/// Gets/sets flag indicating whether the session should be extended with time
		/// </summary>
		[JsonProperty(PropertyName = "is_renewable")]
		public bool CreateRenewableToken { get; set; }

		/// <summary>
		/// Gets/sets customization ID
		/// </summary>
		[JsonProperty(PropertyName = "customization_id")]
		public string CustomizationID { get; set; }

		/// <summary>
		/// Gets/sets client ID
		/// </summary>
		[JsonProperty(PropertyName = "client_id")]
		public string ClientID { get; set; }
	}
}
