/*
 * Contact as exchanged in JSON. Every member is nullable and omitted while null, so a partly
 * filled instance writes only the values it holds. GroupDto and MailContactDto derive from it.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.Common.Dto.Permissions;

namespace Sync.Server.WebServices.Common.Dto.Contacts
{
    public class ContactDto
    {
        [JsonProperty(PropertyName = "identity", NullValueHandling = NullValueHandling.Ignore)]
        public GuidIdentity Identity { get; set; }

        [JsonProperty(PropertyName = "email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "display_name", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "organization_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? OrganizationID { get; set; }

        [JsonProperty(PropertyName = "department", NullValueHandling = NullValueHandling.Ignore)]
        public string Department { get; set; }

        [JsonProperty(PropertyName = "job_title", NullValueHandling = NullValueHandling.Ignore)]
        public string JobTitle { get; set; }

        /// <summary>
        /// Sent under the JSON name "level", not a name taken from the property.
        /// </summary>
        [JsonProperty(PropertyName = "level", NullValueHandling = NullValueHandling.Ignore)]
        public PermissionLevelDto? PermissionLevel { get; set; }

        /// <summary>
        /// Creates a shallow copy of the <see cref="ContactDto"/> object.
        /// </summary>
        public ContactDto Clone()
        {
            // MemberwiseClone keeps the runtime type, so cloning a GroupDto yields a GroupDto.
            // Reference members, such as Identity or a group's MemberIdentities array, stay shared
            // with the original.
            return (ContactDto) MemberwiseClone();
        }
    }
}
