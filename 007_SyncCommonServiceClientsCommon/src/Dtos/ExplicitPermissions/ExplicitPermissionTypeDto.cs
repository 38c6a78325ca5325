/*
 * Maps explicit permission types between their wire name and the entity enum. Weblink is the only
 * type listed, and any other value makes either direction throw ArgumentException.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sync.Common.Entities.ExplicitPermissions;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExplicitPermissionTypeDto
    {
        /// <summary>
        /// The only member and also the zero default, so a DTO whose JSON has no "type" still reads
        /// as Weblink. The text "weblink" is what the converter reads and writes.
        /// </summary>
        [EnumMember(Value = "weblink")]
        Weblink = 0
    }

    public static class ExplicitPermissionTypeExtensions
    {
        public static ExplicitPermissionType ToEntity(this ExplicitPermissionTypeDto dto)
        {
            switch (dto)
            {
                case ExplicitPermissionTypeDto.Weblink:
                    return ExplicitPermissionType.Weblink;
                default:
                    throw new ArgumentException("Not supported explicit permission type");
            }
        }

        public static ExplicitPermissionTypeDto ToDto(this ExplicitPermissionType entity)
        {
            switch (entity)
            {
                case ExplicitPermissionType.Weblink:
                    return ExplicitPermissionTypeDto.Weblink;
                default:
                    throw new ArgumentException("Not supported explicit permission type");
            }
        }
    }
}
