/*
 * DTO for a trash-file server task. Type always reports TrashFile, and the parameters use the
 * trash shape.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    public class TrashFileServerTaskDto : ServerTaskWithParametersDto<TrashFileServerTaskParametersDto>
    {
        [JsonProperty("type")]
        public override ServerTaskTypeDto Type
        {
            get { return ServerTaskTypeDto.TrashFile; }
        }
    }
}
