/*
 * Base for server task DTOs that carry a typed, reference-type parameters object under
 * "parameters". It uses the same converter as ServerTaskDto.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    [JsonConverter(typeof(ServerTaskJsonConverter))]
    public abstract class ServerTaskWithParametersDto<TParameters> : ServerTaskDto
        where TParameters : class
    {
        [JsonProperty("parameters")]
        public TParameters Parameters { get; set; }
    }
}
