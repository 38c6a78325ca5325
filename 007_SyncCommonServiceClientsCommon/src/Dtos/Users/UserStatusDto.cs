/*
 * Account states of a user, mapped to lowercase wire names such as "enabled" and "deleted".
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos.Users
{
    public enum UserStatusDto
    {
        [EnumMember(Value = "pending")]
        Pending,
        [EnumMember(Value = "enabled")]
        Enabled,
        [EnumMember(Value = "disabled")]
        Disabled,
        [EnumMember(Value = "deleted")]
        Deleted
    }
}
