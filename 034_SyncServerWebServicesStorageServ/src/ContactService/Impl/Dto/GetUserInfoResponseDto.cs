/*
 * User JSON extended with the "default_key_id" field, which the user-info request copies into
 * UserInfo.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.StorageService.Client.ContactService.Impl.Dto
{
    public class GetUserInfoResponseDto : UserDto
    {
        [JsonProperty(PropertyName = "default_key_id")]
        public string DefaultKeyID { get; set; }
    }
}
