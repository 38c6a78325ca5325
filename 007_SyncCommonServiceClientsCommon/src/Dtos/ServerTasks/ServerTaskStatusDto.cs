/*
 * States of a server-side task, written as lowercase strings by the attached converter: for
 * example, Canceling is written as "canceling" and Failed as "failed".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    [JsonConverter(typeof(StringEnumConverter))] 
    public enum ServerTaskStatusDto
    {
        [EnumMember(Value = "pending")]
        Pending,
        [EnumMember(Value = "running")]
        Running,
        [EnumMember(Value = "canceling")]
        Canceling,
        [EnumMember(Value = "canceled")]
        Canceled,
        [EnumMember(Value = "completed")]
        Completed,
        [EnumMember(Value = "failed")]
        Failed
    }
}
