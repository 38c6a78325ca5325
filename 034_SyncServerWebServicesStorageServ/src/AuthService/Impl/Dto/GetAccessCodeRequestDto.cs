/*
 * JSON body for requesting an access code; GetAccessCodeRequest fills the lifetime in whole
 * seconds.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl.Dto
{
    public class GetAccessCodeRequestDto
    {
        [JsonProperty(PropertyName = "expires_in")]
        public long ExpirationPeriod { get; set; }
    }
}
