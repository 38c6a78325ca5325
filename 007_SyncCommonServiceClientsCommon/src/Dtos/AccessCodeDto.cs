using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public class AccessCodeDto
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Gets/sets access code expiration period in seconds
        /// </summary>
        [JsonProperty(PropertyName = "expires_in")]
        public long ExpirationPeriod { get; set; }
    }
}
