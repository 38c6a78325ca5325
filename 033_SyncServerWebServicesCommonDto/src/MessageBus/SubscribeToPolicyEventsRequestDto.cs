using System;
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto.MessageBus
{
    /// <summary>
    /// Represents request message payload for policy events.
    /// </summary>
    public class SubscribeToPolicyEventsRequestDto
    {
        /// <summary>
        /// Gets or sets last seen revision.
        /// </summary>
        [JsonProperty(PropertyName = "revision")]
        public Int64 Revision { get; set; }
    }
}
