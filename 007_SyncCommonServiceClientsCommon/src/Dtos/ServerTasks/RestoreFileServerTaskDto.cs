/*
 * DTO for a restore-file server task. Its Type is fixed to RestoreFile and its parameters use the
 * restore shape.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    public class RestoreFileServerTaskDto : ServerTaskWithParametersDto<RestoreFileServerTaskParametersDto>
    {
        [JsonProperty("type")]
        public override ServerTaskTypeDto Type
        {
            get { return ServerTaskTypeDto.RestoreFile; }
        }
    }
}
