/*
 * Maps the wire names of explicit permission levels to enum members, and converts those members
 * one to one to and from the ExplicitPermissionLevel entity. The match is by member name, not by
 * number, so the numbering of the two enums does not have to agree.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sync.Common.Entities.ExplicitPermissions;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    /// <summary>
    /// StringEnumConverter reads and writes the EnumMember text. For example, WriteOnly is written
    /// as "write_only".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExplicitPermissionsLevelDto
    {
        /// <summary>
        /// Zero, and so the value a DTO holds when "level" is absent. It has no EnumMember text and
        /// no case in ToEntity, so converting it throws. The members after it are numbered 1 to 6
        /// implicitly.
        /// </summary>
        Unknown = 0,
        [EnumMember(Value = "preview")]
        Preview,
        [EnumMember(Value = "read")]
        Read,
        [EnumMember(Value = "write")]
        Write,
        [EnumMember(Value = "write_only")]
        WriteOnly,
        [EnumMember(Value = "full_control")]
        FullControl,
        [EnumMember(Value = "owner")]
        Owner
    }

    public static class ExplicitPermissionLevelExtensions
    {
        /// <summary>
        /// Each listed DTO member returns the entity member of the same name. For example,
        /// FullControl maps to ExplicitPermissionLevel.FullControl.
        /// </summary>
        public static ExplicitPermissionLevel ToEntity(this ExplicitPermissionsLevelDto dto)
        {
            switch (dto)
            {
                case ExplicitPermissionsLevelDto.Preview:
                    return ExplicitPermissionLevel.Preview;
                case ExplicitPermissionsLevelDto.Read:
                    return ExplicitPermissionLevel.Read;
                case ExplicitPermissionsLevelDto.Write:
                    return ExplicitPermissionLevel.Write;
                case ExplicitPermissionsLevelDto.WriteOnly:
                    return ExplicitPermissionLevel.WriteOnly;
                case ExplicitPermissionsLevelDto.FullControl:
                    return ExplicitPermissionLevel.FullControl;
                case ExplicitPermissionsLevelDto.Owner:
                    return ExplicitPermissionLevel.Owner;
                default:
                    // Reached by Unknown and by any integer cast to the enum that has no named
                    // member.
                    throw new ArgumentException("Invalid permission level");
            }
        }

        /// <summary>
        /// The reverse of ToEntity. Any entity value without a case below throws instead of being
        /// sent as Unknown.
        /// </summary>
        public static ExplicitPermissionsLevelDto ToDto(this ExplicitPermissionLevel entity)
        {
            switch (entity)
            {
                case ExplicitPermissionLevel.Preview:
                    return ExplicitPermissionsLevelDto.Preview;
                case ExplicitPermissionLevel.Read:
                    return ExplicitPermissionsLevelDto.Read;
                case ExplicitPermissionLevel.Write:
                    return ExplicitPermissionsLevelDto.Write;
                case ExplicitPermissionLevel.WriteOnly:
                    return ExplicitPermissionsLevelDto.WriteOnly;
                case ExplicitPermissionLevel.FullControl:
                    return ExplicitPermissionsLevelDto.FullControl;
                case ExplicitPermissionLevel.Owner:
                    return ExplicitPermissionsLevelDto.Owner;
                default:
                    throw new ArgumentException("Invalid permission level");
            }
        }
    }
}
