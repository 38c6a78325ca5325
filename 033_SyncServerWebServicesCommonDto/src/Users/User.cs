/*
 * Enumerations for users: the account's life-cycle status and the installation status of the
 * service for that user, both serialized by StringEnumConverter as their EnumMember strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Server.WebServices.Common.Dto.Users
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserStatusDto
    {
        /// <summary>
        /// Pending is pinned to 0, so a user status that is never set reads as Pending.
        /// </summary>
        [EnumMember(Value = "pending")]
        Pending = 0,

        [EnumMember(Value = "enabled")]
        Enabled,

        [EnumMember(Value = "disabled")]
        Disabled,

        [EnumMember(Value = "deleted")]
        Deleted
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserServiceStatusDto
    {
        /// <summary>
        /// NotInstalled is the first member and so has value 0, the state an unset field holds.
        /// </summary>
        [EnumMember(Value = "not_installed")]
        NotInstalled,

        [EnumMember(Value = "pending_admin_approval")]
        PendingAdminApproval,

        [EnumMember(Value = "pending_signup")]
        PendingSignup,

        [EnumMember(Value = "installed")]
        Installed,

        [EnumMember(Value = "uninstalled")]
        Uninstalled,
    }
}
