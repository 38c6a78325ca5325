/*
 * Body for granting an external permission. The password is left out when null, and is_direct is
 * left out while it holds its default of null.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto {
    public class GrantExternalPermissionRequestDto {
        [JsonProperty(PropertyName = "password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "is_direct", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? IsDirect { get; set; }
    }
}
