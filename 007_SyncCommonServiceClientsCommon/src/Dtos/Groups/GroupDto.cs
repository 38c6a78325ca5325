/*
 * Converts groups between the entity and the contact-based GroupDto. ToDto fills the shared
 * contact fields through the generic ToDto<GroupDto>() call and then copies the member identities
 * into a new array. ToEntity reads the contact fields and the members through the group builder.
 * Because of Ignore, a null MemberIdentities array is left out of the JSON.
 */
using System.Linq;
using Newtonsoft.Json;
using Sync.Common.Contracts;
using Sync.Common.Entities.Groups;
using Sync.Common.Entities.Identities;
using Sync.Common.ServiceClients.Common.Dtos.Contacts;

namespace Sync.Common.ServiceClients.Common.Dtos.Groups
{
    public static class GroupExtensions
    {
        public static GroupDto ToDto(this Group group)
        {
            Guard.NotNull(group, "group");
            GroupDto result = group.ToDto<GroupDto>();
            // ToArray takes a copy of the collection, so changes to the group's member list made
            // later do not reach this DTO.
            result.MemberIdentities = group.MemberIdentities.ToArray();
            return result;
        }

        public static Group ToEntity(this GroupDto groupDto)
        {
            Guard.NotNull(groupDto, "groupDto");
            Group entity = Group.GetBuilder()
                .FromContactDto(groupDto)
                .WithMemberIdentities(groupDto.MemberIdentities)
                .Build();
            return entity;
        }
    }

    public class GroupDto : ContactDto
    {
        [JsonProperty(PropertyName = "member_identities", NullValueHandling = NullValueHandling.Ignore)]
        public GuidIdentity[] MemberIdentities { get; set; }
    }
}
