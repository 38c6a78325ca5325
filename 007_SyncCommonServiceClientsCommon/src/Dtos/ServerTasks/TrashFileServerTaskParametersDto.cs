/*
 * Trash task parameters as JSON: file ID, owner path and an optional maximum revision, all of
 * which ToEntity passes on unchecked.
 */
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    public class TrashFileServerTaskParametersDto
    {
        [JsonProperty("file_id")]
        public string FileID { get; set; }

        [JsonProperty("file_owner_path")]
        public string FileOwnerPath { get; set; }

        [JsonProperty("max_revision")]
        public long? MaxRevision { get; set; }
    }
}
