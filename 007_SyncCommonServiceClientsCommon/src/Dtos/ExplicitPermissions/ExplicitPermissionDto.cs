/*
 * Carries one explicit permission, such as a web link, with its access level and optional password
 * and expiry, and maps it to and from the ExplicitPermission entity. Type and level pass through
 * their own enum mappers in both directions. Those mappers throw ArgumentException on any value
 * they do not list.
 */
using System;
using Newtonsoft.Json;
using Sync.Common.Contracts;
using Sync.Common.Entities.ExplicitPermissions;
using Sync.Common.Entities.Files;
using Sync.Common.ServiceClients.Common.Dtos.Files;
using Sync.Common.ServiceClients.Common.Dtos.Permissions;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    public class ExplicitPermissionDto
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [JsonProperty(PropertyName = "type")]
        public ExplicitPermissionTypeDto Type { get; set; }

        [JsonProperty(PropertyName = "level")]
        public ExplicitPermissionsLevelDto Level { get; set; }

        /// <summary>
        /// With Ignore, a null Password or ExpirationDate is left out of the written JSON instead
        /// of being written as null. CreationDate has no such setting, so a null creation date is
        /// still written as null.
        /// </summary>
        [JsonProperty(PropertyName = "password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "expiration_date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDate { get; set; }

        [JsonProperty(PropertyName = "creation_date")]
        public DateTime? CreationDate { get; set; }

        [JsonProperty(PropertyName = "is_linked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsLinked { get; set; }
    }

    public static class ExplicitPermissionExtentions
    {
        public static ExplicitPermissionDto ToDto(this ExplicitPermission entity)
        {
            return new ExplicitPermissionDto()
                   {
                       ID = entity.Id,
                       CreationDate = entity.CreationDate,
                       ExpirationDate = entity.ExpirationDate,
                       IsLinked = entity.IsLinked,
                       Level = entity.Level.ToDto(),
                       Password = entity.Password,
                       Type = entity.Type.ToDto()
                   };
        }

        public static ExplicitPermission ToEntity(this ExplicitPermissionDto dto)
        {
            // Arguments are positional, so their order must match the constructor. If "level" is
            // missing from the JSON, Level keeps its default of Unknown (0), and Level.ToEntity()
            // throws "Invalid permission level".
            return new ExplicitPermission(dto.ID, dto.Type.ToEntity(), dto.Level.ToEntity(), dto.Password, dto.ExpirationDate, dto.CreationDate, dto.IsLinked);
        }
    }
}
