/*
 * Holds the trash time. A missing trashed_on leaves DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    public class TrashDto
    {
        [JsonProperty("trashed_on")]
        public DateTime TrashedOn { get; set; }
    }
}
