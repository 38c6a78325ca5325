/*
 * JSON reply to an access-code request, carrying the code and its lifetime under snake_case keys.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl.Dto
{
    public class GetAccessCodeResponseDto
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public long ExpirationPeriod { get; set; }
    }
}
