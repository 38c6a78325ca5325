/*
 * Restore task parameters as JSON: a file ID and an optional date, which ToEntity requires to be
 * present.
 */
using System;
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    public class RestoreFileServerTaskParametersDto
    {
        [JsonProperty("file_id")]
        public string FileID { get; set; }

        [JsonProperty("date")]
        public DateTime? Date { get; set; }
    }
}
