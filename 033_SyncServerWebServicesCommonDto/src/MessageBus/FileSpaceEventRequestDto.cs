using System;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Represents request message payload for filespace events.
    /// </summary>
    public class FileSpaceEventRequestDto
    {
        /// <summary>
        /// Gets or sets path of the filespace.
        /// </summary>
        [JsonProperty(PropertyName = "path")]
        public String Path { get; set; }

        /// <summary>
        /// Gets or sets last seen revision.
        /// </summary>
        [JsonProperty(PropertyName = "revision")]
        public Int64 Revision { get; set; }

        /// <summary>
        /// Gets or sets folders to filter the events by.
        /// </summary>
        [JsonProperty(PropertyName = "folder_filter", NullValueHandling = NullValueHandling.Ignore)]
        public String[] FolderFilter { get; set; }
    }
}
