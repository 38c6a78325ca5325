/*
 * Extends ContactDto with type, organizational unit, status, service status, invite permission and
 * last password change date, each nullable and omitted from JSON output when null.
 */
using System;
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto.Contacts;

namespace Sync.Server.WebServices.Common.Dto.Users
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

        [JsonProperty("can_invite_external_users", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CanInviteExternalUsers { get; set; }

        /// <summary>
        /// Creates a shallow copy of the <see cref="UserDto"/> object.
        /// </summary>
        /// <returns/>
        public new UserDto Clone()
        {
            // MemberwiseClone also copies ContactDto's fields, sharing any objects that
            // reference-type fields point to. Because Clone is declared new rather than override,
            // a call through a ContactDto-typed reference does not reach this method.
            return (UserDto) MemberwiseClone();
        }

        [JsonProperty("last_password_change_date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastPasswordChangeDate { get; set; }
    }
}
