/*
 * Base JSON shape for server tasks. Each subclass fixes Type, and the attached converter supplies
 * the concrete subclass for a type value. ID and status are nullable here, but ToEntity requires
 * both.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    [JsonConverter(typeof(ServerTaskJsonConverter))]
    public abstract class ServerTaskDto
    {
        [JsonProperty("type")]
        public abstract ServerTaskTypeDto Type { get; }

        [JsonProperty("id")]
        public long? ID { get; set; }

        [JsonProperty("status")]
        public ServerTaskStatusDto? Status { get; set; }

        [JsonProperty("error")]
        public ServerTaskErrorDto Error { get; set; }
    }
}
