/*
 * Permission levels with their wire names. Unlike ExplicitPermissionsLevelDto, this type carries
 * no converter attribute and has no Preview or WriteOnly level.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.Permissions
{
    public enum PermissionLevelDto
    {
        [EnumMember(Value = "read")]
        Read,
        [EnumMember(Value = "write")]
        Write,
        [EnumMember(Value = "full_control")]
        FullControl,
        [EnumMember(Value = "owner")]
        Owner
    }
}
