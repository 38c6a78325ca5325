/*
 * Holds an access code and its expires_in period, both read from and written to JSON.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.Common.Dto
{ 
    public class AccessCodeDto
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public long ExpirationPeriod { get; set; }
    }
}
