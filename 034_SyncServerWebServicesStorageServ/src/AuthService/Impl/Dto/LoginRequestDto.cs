/*
 * JSON body that LoginRequest posts to the token path: the wanted token lifetime in whole seconds,
 * whether the token should be renewable, the customization ID and the client ID as a string.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl.Dto
{
    public class LoginRequestDto
    {
        [JsonProperty(PropertyName = "expires_in")]
        public long TokenExpirationPeriod { get; set; }

        [JsonProperty(PropertyName = "is_renewable")]
        public bool CreateRenewableToken { get; set; }

        [JsonProperty(PropertyName = "customization_id")]
        public string CustomizationID { get; set; }

        /// <summary>
        /// Filled from the request's ClientID through ToString.
        /// </summary>
        [JsonProperty(PropertyName = "client_id")]
        public string ClientID { get; set; }
    }
}
