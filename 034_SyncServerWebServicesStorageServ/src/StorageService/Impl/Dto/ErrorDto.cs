/*
 * Error reply body holding the error code as a raw string, plus a message.
 */
using Newtonsoft.Json;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto
{
    public class ErrorDto
    {
        [JsonProperty(PropertyName = "code")]
        public string ErrorCodeStr { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
