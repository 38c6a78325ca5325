using System;
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Client file status report from client to the server.
    /// </summary>
    public class ClientFileStatusReportDto
    {
        /// <summary>
        /// Gets or sets user reporting editors information.
        /// </summary>
        [JsonProperty(PropertyName = "user")]
        public UserDto User { get; set; }
        
        /// <summary>
        /// Gets or sets client information.
        /// </summary>
        [JsonProperty(PropertyName = "client")]
        public ClientDto Client { get; set; }

        /// <summary>
        /// Gets or sets path of the file.
        /// </summary>
        [JsonProperty(PropertyName = "path")]
        public String Path { get; set; }

        /// <summary>
        /// Gets or sets status of the file.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public ClientFileStatusDto StatusDto { get; set; }

        /// <summary>
        /// Gets or sets the date of first edit for the file. Should be set for when user is one of first three (3) users editing.
        /// </summary>
        [JsonProperty(PropertyName = "first_edit_date")]
        public DateTime? FirstEditDate { get; set; }

        public class ClientDto
        {
            /// <summary>
            /// Gets or sets id of the client.
            /// </summary>
            [JsonProperty(PropertyName = "id")]
            public String ID { get; set; }
        }
    }
}
