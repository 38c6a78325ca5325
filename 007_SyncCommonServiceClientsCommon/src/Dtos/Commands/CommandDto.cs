/*
 * JSON shape of a client command: a command type, plus a target path whose key is left out when it
 * is null.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.Commands
{
    public class CommandDto
    {
        [JsonProperty("type")]
        public virtual CommandTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "target_path", NullValueHandling = NullValueHandling.Ignore)]
        public string FilePath { get; set; }
    }
}
