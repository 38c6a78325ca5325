/*
 * Body for a permission grant: the level as a server string, with is_synced_by_default left out
 * when null.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class GrantPermissionRequestDto
    {
        [JsonProperty(PropertyName = "level")]
        public string PermissionLevelStr { get; set; }

        [JsonProperty(PropertyName = "is_synced_by_default", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSyncedByDefault { get; set; }
    }
}
