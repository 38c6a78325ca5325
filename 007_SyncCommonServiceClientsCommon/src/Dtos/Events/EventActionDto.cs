/*
 * Actions an event can report, each mapped to a lowercase wire name. The type has no converter
 * attribute, so string output depends on the serializer settings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.Events
{
    public enum EventActionDto
    {
        [EnumMember(Value = "created")]
        Created,
        [EnumMember(Value = "deleted")]
        Deleted,
        [EnumMember(Value = "updated")]
        Updated,
        [EnumMember(Value = "restored")]
        Restored,
        [EnumMember(Value = "moved")]
        Moved,
        [EnumMember(Value = "expired")]
        Expired
    }
}
