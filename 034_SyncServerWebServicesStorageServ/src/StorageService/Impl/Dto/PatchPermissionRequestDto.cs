/*
 * Body for a partial permission update. Each field is nullable and left out of the JSON when null,
 * so only the fields the caller sets are sent.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto.Permissions;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class PatchPermissionRequestDto
    {
        [JsonProperty(PropertyName = "is_grantee_notified", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsGranteeNotified { get; set; }

        [JsonProperty(PropertyName = "level", NullValueHandling = NullValueHandling.Ignore)]
        public PermissionLevelDto? PermissionLevel { get; set; }
    }
}
