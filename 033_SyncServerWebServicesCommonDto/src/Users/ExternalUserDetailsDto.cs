/*
 * Holds the display_name, password and service_status JSON keys, and null strings are left out of
 * output.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Users
{
    public class ExternalUserDetailsDto
    {
        [JsonProperty(PropertyName = "display_name", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        /// <summary>
        /// A value type (UserDto declares it nullable), so Ignore never drops it and an unset
        /// instance sends the default value.
        /// </summary>
        [JsonProperty(PropertyName = "service_status", NullValueHandling = NullValueHandling.Ignore)]
        public UserServiceStatusDto ServiceStatus { get; set; }
    }
}
