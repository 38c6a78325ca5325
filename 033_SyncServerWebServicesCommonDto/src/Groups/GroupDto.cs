/*
 * A contact that also carries its members' identities, which are left out of the JSON while null.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.Common.Dto.Contacts;

namespace Sync.Server.WebServices.Common.Dto.Groups
{
    public class GroupDto : ContactDto
    {
        [JsonProperty(PropertyName = "member_identities", NullValueHandling = NullValueHandling.Ignore)]
        public GuidIdentity[] MemberIdentities { get; set; }
    }
}
