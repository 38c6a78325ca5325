/*
 * Admin roles as they appear on the wire. The type-level StringEnumConverter writes each role as
 * its EnumMember text, so AuditLog serializes as "audit_log" and OrganizationManagement as
 * "organization_management".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.Admins
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AdminUserRoleDto
    {
        [EnumMember(Value = "file_management")]
        FileManagement,
        [EnumMember(Value = "wipe")]
        Wipe,
        [EnumMember(Value = "lock")]
        Lock,
        [EnumMember(Value = "audit_log")]
        AuditLog,
        [EnumMember(Value = "organization")]
        Organization,
        [EnumMember(Value = "organization_management")]
        OrganizationManagement,
        [EnumMember(Value = "client_management")]
        ClientManagement,
    }
}
