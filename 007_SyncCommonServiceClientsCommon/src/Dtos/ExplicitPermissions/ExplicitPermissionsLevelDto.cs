/*
 * Levels of explicit permission, written as their EnumMember strings by the attached
 * StringEnumConverter. Integer values follow declaration order, from Read at 0 to Owner at 5, so
 * reordering the members changes them.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExplicitPermissionsLevelDto
    {
        [EnumMember(Value = "read")]
        Read,
        [EnumMember(Value = "preview")]
        Preview,
        [EnumMember(Value = "write")]
        Write,
        [EnumMember(Value = "write_only")]
        WriteOnly,
        [EnumMember(Value = "full_control")]
        FullControl,
        [EnumMember(Value = "owner")]
        Owner,
    }
}
