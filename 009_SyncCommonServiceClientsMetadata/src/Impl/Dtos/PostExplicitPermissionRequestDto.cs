/*
 * Converts a PostExplicitPermissionRequest into the JSON body shape used by Newtonsoft.Json.
 */
using Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions;
using System;
using Newtonsoft.Json;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Metadata.Impl.Dtos
{
    public class PostExplicitPermissionRequestDto
    {
        [JsonProperty(PropertyName = "type")]
        public ExplicitPermissionTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "level")]
        public ExplicitPermissionsLevelDto Level { get; set; }

        /// <summary>
        /// Only ExpirationDate is omitted when null. Password has no NullValueHandling setting, so
        /// a null password follows the serializer's default null handling.
        /// </summary>
        [JsonProperty(PropertyName = "expiration_date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDate { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }

    public static class PostExplicitPermissionRequestExtensions
    {
        /// <summary>
        /// Level and Type go through their own ToDto conversions, while ExpirationDate and Password
        /// are copied unchanged.
        /// </summary>
        public static PostExplicitPermissionRequestDto ToDto(this PostExplicitPermissionRequest request)
        {
            return new PostExplicitPermissionRequestDto()
            {
                ExpirationDate = request.ExpirationDate,
                Level = request.Level.ToDto(),
                Password = request.Password,
                Type = request.Type.ToDto()
            };
        }
    }
}
