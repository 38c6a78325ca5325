/*
 * Extends the contact DTO with user-only fields. Each field is nullable and is left out of the
 * JSON when null, so partial objects serialize without those keys. ToEntity later requires type,
 * status and service status.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.ServiceClients.Common.Dtos.Contacts;

namespace Sync.Common.ServiceClients.Common.Dtos.Users
{
    public class UserDto : ContactDto
    {
        [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
        public ContactTypeDto? Type { get; set; }

        [JsonProperty("organizational_unit_id", NullValueHandling = NullValueHandling.Ignore)]
        public int? OrganizationalUnitID { get; set; }

        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public UserStatusDto? Status { get; set; }

        [JsonProperty("service_status", NullValueHandling = NullValueHandling.Ignore)]
        public UserServiceStatusDto? ServiceStatus { get; set; }
        
        /// <summary>
        /// When this is absent, GetValueOrDefault in ToEntity turns it into false.
        /// </summary>
        [JsonProperty("can_invite_external_users", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CanInviteExternalUsers { get; set; }

        [JsonProperty("last_password_change_date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastPasswordChangeDate { get; set; }
    }
}
