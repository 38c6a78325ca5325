/*
 * Install states of a user's service, mapped to snake-case wire names. The type has no converter
 * attribute, so string output depends on the serializer settings.
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos.Users
{
    public enum UserServiceStatusDto
    {
        [EnumMember(Value = "not_installed")]
        NotInstalled,
        [EnumMember(Value = "pending_admin_approval")]
        PendingAdminApproval,
        [EnumMember(Value = "pending_signup")]
        PendingSignup,
        [EnumMember(Value = "installed")]
        Installed,
        [EnumMember(Value = "uninstalled")]
        Uninstalled
    }
}
