/*
 * Maps one grantee row to snake_case JSON, with the permission level typed directly as
 * PermissionLevelDto rather than kept as text and converted later as PermissionDto does.
 */
using Newtonsoft.Json;
using Sync.Common.Entities.Identities;
using Sync.Server.WebServices.Common.Dto.Contacts;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.Permissions
{
    public class ShareDialogPermissionDto
    {

        [JsonProperty(PropertyName = "grantee_identity")]
        public Identity GranteeIdentity { get; set; }

        [JsonProperty(PropertyName = "grantee_display_name")]
        public string GranteeDisplayName { get; set; }

        [JsonProperty(PropertyName = "level")]
        public PermissionLevelDto PermissionLevel { get; set; }

        /// <summary>
        /// ContactTypeDto is a value type (other DTOs use it as ContactTypeDto?), so a missing
        /// grantee_type reads as the enum's default here, not null.
        /// </summary>
        [JsonProperty(PropertyName = "grantee_type")]
        public ContactTypeDto GranteeType { get; set; }

        /// <summary>
        /// Both group counts are nullable, so they stay null when their keys are absent rather than
        /// reading as 0.
        /// </summary>
        [JsonProperty(PropertyName = "group_member_count")]
        public int? GroupMemberCount { get; set; }

        [JsonProperty(PropertyName = "group_member_count_with_different_level")]
        public int? CountOfMembersWithDifferentLevel { get; set; }

        [JsonProperty(PropertyName = "grantee_service_status")]
        public UserServiceStatusDto GranteeServiceStatus { get; set; }

         /// <summary>
        /// Is this permission a grant per link.
        /// </summary>
         [JsonProperty(PropertyName = "is_linked")]
        public bool IsLinked { get; set; }

         /// <summary>
        /// Sets whether or not the grantee gets notified about the permision grant
        /// </summary>
        [JsonProperty(PropertyName = "is_grantee_notified")]
        public bool IsGranteeNotified { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }
}
