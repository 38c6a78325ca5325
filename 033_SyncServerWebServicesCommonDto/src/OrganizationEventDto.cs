/*
 * Maps one event about a contact to snake_case JSON keys. It carries the contact's ContactTypeDto
 * type, the action, its GuidIdentity and descriptive text fields, plus date and revision.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.Common.Dto.Contacts;

namespace Sync.Server.WebServices.Common.Dto
{
    public class OrganizationEventDto
    {
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "revision")]
        public long Revision { get; set; }

        [JsonProperty(PropertyName = "type")]
        public ContactTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "action")]
        public ServerEventActionDto Action { get; set; }

        [JsonProperty(PropertyName = "identity")]
        public GuidIdentity Identity { get; set; }

        [JsonProperty(PropertyName = "display_name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "department")]
        public string Department { get; set; }

        [JsonProperty(PropertyName = "job_title")]
        public string JobTitle { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a null array is left out of serialized output instead of
        /// being written as null, and a null in incoming JSON leaves the property null.
        /// GroupIdentity below behaves the same way.
        /// </summary>
        [JsonProperty(PropertyName = "member_identities", NullValueHandling=NullValueHandling.Ignore)]
        public GuidIdentity[] MemberIdentities { get; set; }

        [JsonProperty(PropertyName = "group_identity", NullValueHandling=NullValueHandling.Ignore)]
        public GuidIdentity GroupIdentity { get; set; }
    }
}
