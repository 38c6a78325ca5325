/*
 * Maps a PatchExplicitPermissionRequest onto a Newtonsoft.Json DTO that carries its two fields
 * under snake_case JSON names.
 */
using System;

using Newtonsoft.Json;

namespace Sync.Common.ServiceClients.Metadata.Impl.Dtos
{
    public class PatchExplicitPermissionRequestDto
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves null properties out of the JSON, so a patch that sets
        /// only one field sends just that field.
        /// </summary>
        [JsonProperty(PropertyName = "expiration_date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDate { get; set; }

        [JsonProperty(PropertyName = "password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }
    }

    public static class PatchExplicitPermissionRequestExtensions
    {
        public static PatchExplicitPermissionRequestDto ToDto(this PatchExplicitPermissionRequest entity) 
        {
            return new PatchExplicitPermissionRequestDto()
            {
                ExpirationDate = entity.ExpirationDate,
                Password = entity.Password
            };
        }
    }
}
