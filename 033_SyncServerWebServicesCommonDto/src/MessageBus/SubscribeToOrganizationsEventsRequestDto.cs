using System;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Represents request message payload for organizations events.
    /// </summary>
    public class SubscribeToOrganizationsEventsRequestDto
    {
        /// <summary>
        /// Gets or sets last seen revision.
        /// </summary>
        [JsonProperty(PropertyName = "revision")]
        public Int64 Revision { get; set; }
    }
}
