using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.ContactService.Impl.Dto
{
    public class GetUserInfoResponseDto
    {
        [JsonProperty(PropertyName = "default_key_id")]
        public string DefaultKeyID { get; set; }
    }
}
