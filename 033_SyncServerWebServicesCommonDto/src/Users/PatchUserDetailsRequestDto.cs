/*
 * Wraps one UserDetailsDto under a single details JSON key.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.Users
{
    public class PatchUserDetailsRequestDto
    {
        [JsonProperty(PropertyName = "details")]
        public UserDetailsDto Details { get; set; }
    }
}
