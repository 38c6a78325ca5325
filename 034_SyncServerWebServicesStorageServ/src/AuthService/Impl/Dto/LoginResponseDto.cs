/*
 * JSON reply from the token path: the access token, its lifetime, the user's identity and
 * organization, and the base URLs of five other services. LoginRequest keeps the token and turns
 * each URL string into a Uri, so a missing or malformed URL makes that step throw.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl.Dto
{
    public class LoginResponseDto
    {
        /// <summary>
        /// Stored by LoginRequest in its Token property; LoginResponse has no field for it.
        /// </summary>
        [JsonProperty(PropertyName = "access_token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public long TokenExpirationPeriod { get; set; }

        [JsonProperty(PropertyName = "user_identity")]
        public Identity UserIdentity { get; set; }

        [JsonProperty(PropertyName = "organization_id")]
        public int OrganizationID { get; set; }

        [JsonProperty(PropertyName = "storage_service_url")]
        public string StorageServiceUrl { get; set; }

        [JsonProperty(PropertyName = "kms_url")]
        public string KmsUrl { get; set; }

        [JsonProperty(PropertyName = "message_bus_url")]
        public string MessageBusUrl { get; set; }

        [JsonProperty(PropertyName = "diagnostic_service_url")]
        public string DiagnosticServiceUrl { get; set; }

        [JsonProperty(PropertyName = "web_app_url")]
        public string WebAppUrl { get; set; }
    }
}
