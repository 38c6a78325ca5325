/*
 * Maps permission levels one to one between the entity and DTO enums, in both directions. Read,
 * Write, FullControl and Owner keep their names.
 */
using System;
using Sync.Common.Entities.Permissions;

namespace Sync.Common.ServiceClients.Common.Dtos.Permissions
{
    public static class PermissionExtensions
    {
        public static PermissionLevel ToEntity(this PermissionLevelDto permissionLevelDto)
        {
            switch (permissionLevelDto)
            {
                case PermissionLevelDto.Read:
                    return PermissionLevel.Read;
                case PermissionLevelDto.Write:
                    return PermissionLevel.Write;
                case PermissionLevelDto.FullControl:
                    return PermissionLevel.FullControl;
                case PermissionLevelDto.Owner:
                    return PermissionLevel.Owner;
                // Values outside the four named levels throw rather than falling back to some
                // other permission level.
                default:
                    throw new ArgumentOutOfRangeException("permissionLevelDto");
            }
        }

        public static PermissionLevelDto ToDto(this PermissionLevel permissionLevel)
        {
            switch (permissionLevel)
            {
                case PermissionLevel.Read:
                    return PermissionLevelDto.Read;
                case PermissionLevel.Write:
                    return PermissionLevelDto.Write;
                case PermissionLevel.FullControl:
                    return PermissionLevelDto.FullControl;
                case PermissionLevel.Owner:
                    return PermissionLevelDto.Owner;
                // The same rule applies going out: an unnamed entity value throws, so a new level
                // needs a case here and in ToEntity.
                default:
                    throw new ArgumentOutOfRangeException("permissionLevel");
            }
        }
    }
}
