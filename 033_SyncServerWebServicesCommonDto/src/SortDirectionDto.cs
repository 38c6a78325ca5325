/*
 * Sort order for list requests, written as "asc" or "desc" because StringEnumConverter uses the
 * EnumMember names.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Server.WebServices.Common.Dto
{
    /// <summary>
    /// Sorting direction.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SortDirectionDto
    {
        [EnumMember(Value = "asc")]
        Ascending,

        [EnumMember(Value = "desc")]
        Descending
    }
}
