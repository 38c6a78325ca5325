using System;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Client file status messages.
    /// </summary>
    public class ClientFileStatusMessageDto
    {
        /// <summary>
        /// Gets or sets path of the file.
        /// </summary>
        [JsonProperty(PropertyName = "path")]
        public String Path { get; set; }

        /// <summary>
        /// Gets or sets status of the client file.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public ClientFileStatusDto StatusDto { get; set; }
    }
}
