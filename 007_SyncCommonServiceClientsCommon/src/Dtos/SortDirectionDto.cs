/*
 * Sort order, sent on the wire as "asc" or "desc".
 */
using System.Runtime.Serialization;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public enum SortDirectionDto
    {
        [EnumMember(Value = "asc")]
        Ascending,
        [EnumMember(Value = "desc")]
        Descending
    }
}
