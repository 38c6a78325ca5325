/*
 * Kinds of explicit permission, written as strings by the attached converter. "weblink" is the
 * only kind.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExplicitPermissionTypeDto
    {
        [EnumMember(Value = "weblink")]
        Weblink
    }
}
