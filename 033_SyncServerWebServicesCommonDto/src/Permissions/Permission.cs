/*
 * Enumerations for permissions: the access levels a grantee can hold and the fields a permission
 * list can be sorted by.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.Permissions
{
    public enum PermissionLevelDto
    {
        /// <summary>
        /// Read is pinned to 0, so an unset level field holds Read, and the other levels count up
        /// from it.
        /// </summary>
        [EnumMember(Value = "read")]
        Read = 0,

        [EnumMember(Value = "preview")]
        Preview,

        [EnumMember(Value = "write")]
        Write,

        [EnumMember(Value = "write_only")]
        WriteOnly,

        [EnumMember(Value = "full_control")]
        FullControl,

        [EnumMember(Value = "owner")]
        Owner
    }

    public enum Permissions3SortTypeDto
    {
        [EnumMember(Value = "grantee_display_name")]
        GranteeDisplayName,

        [EnumMember(Value = "level")]
        Level,
    }
}
