using System;
using Newtonsoft.Json;
using Sync.Common.Entities.ExplicitPermissions;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    public enum ExplicitPermissionsLevelDto
    {
        Unknown = 0,
        Preview,
        Read,
        Write,
        WriteOnly,
        FullControl,
        Owner
    }

    public static class ExplicitPermissionLevelExtensions
    {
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
                    throw new ArgumentException("Invalid permission level");
            }
        }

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
