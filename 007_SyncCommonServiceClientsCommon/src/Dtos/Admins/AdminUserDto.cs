/*
 * Carries an admin user as JSON: every field inherited from ContactDto, plus an external identity
 * and a roles array. Unlike the base fields, these two are written even when null.
 */
namespace Sync.Common.ServiceClients.Common.Dtos.Admins
{
    using Newtonsoft.Json;
    using Sync.Common.Entities.Identities;
    using Sync.Common.ServiceClients.Common.Dtos.Contacts;

    public class AdminUserDto : ContactDto
    {
        [JsonProperty(PropertyName = "external_identity")]
        public GuidIdentity ExternalIdentity { get; set; }

        [JsonProperty(PropertyName = "roles")]
        public AdminUserRoleDto[] Roles { get; set; }
    }
}
