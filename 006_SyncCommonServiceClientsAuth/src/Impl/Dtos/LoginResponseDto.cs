using Newtonsoft.Json;
using Sync.Common.Entities.Identities;

namespace Sync.Common.ServiceClients.Auth.Impl.Dtos
{
	/// <summary>
	/// DTO of <see cref="LoginResponse"/>
	/// </summary>
	public class LoginResponseDto
	{
		/// <summary>
		/// Gets/sets authorization token
		/// </summary>
		[JsonProperty(PropertyName = "access_token")]
		public string Token { get; set; }

		/// <summary>
		/// Gets/sets token expiration period in seconds
		/// </summary>
		[JsonProperty(PropertyName = "expires_in")]
		public long TokenExpirationPeriod { get; set; }

		/// <summary>
		/// Gets/sets data about the user (session owner)
		/// </summary>
		[JsonProperty(PropertyName = "user_identity")]
		public Identity UserIdentity { get; set; }

		/// <summary>
		/// Gets/sets ID of organization the session owner belongs to
		/// </summary>
		[JsonProperty(PropertyName = "organization_id")]
		public int OrganizationID { get; set; }

		/// <summary>
		/// Gets/sets url to MetadataService
		/// </summary>
		[JsonProperty(PropertyName = "metadata_service_url")]
		public string MetadataServiceUrl { get; set; }

		/// <summary>
		/// Gets/sets url to StorageService
		/// </summary>
		[JsonProperty(PropertyName = "storage_service_url")]
		public string StorageServiceUrl { get; set; }

		/// <summary>
		/// Gets/sets url to KMS
		/// </summary>
		[JsonProperty(PropertyName = "kms_url")]
		public string KmsUrl { get; set; }

		/// <summary>
		/// Gets/sets url to MessageBus
		/// </summary>
		[JsonProperty(PropertyName = "message_bus_url")]
		public string MessageBusUrl { get; set; }

		/// <summary>
		/// Gets/sets url to Diagnostic service
		/// </summary>
		[JsonProperty(PropertyName = "diagnostic_service_url")]
		public string DiagnosticServiceUrl { get; set; }

		/// <summary>
		/// Gets/sets url to WebApp
		/// </summary>
		[JsonProperty(PropertyName = "web_app_url")]
		public string WebAppUrl { get; set; }

		/// <summary>
		/// Gets/sets url to UpdateService
		/// </summary>
		[JsonProperty(PropertyName = "update_service_url")]
		public string UpdateServiceUrl { get; set; }
	}
}
