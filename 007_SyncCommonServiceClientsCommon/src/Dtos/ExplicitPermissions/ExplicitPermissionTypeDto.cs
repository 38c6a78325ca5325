using System;
using Newtonsoft.Json;
using Sync.Common.Entities.ExplicitPermissions;

namespace Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions
{
    public enum ExplicitPermissionTypeDto
    {
        Weblink = 0
    }

    public static class ExplicitPermissionTypeExtensions
    {
        public static ExplicitPermissionType ToEntity(this ExplicitPermissionTypeDto dto)
        {
            switch (dto)
            {
                case ExplicitPermissionTypeDto.Weblink:
                    return ExplicitPermissionType.WebLink;
                default:
                    throw new ArgumentException("Not supported explicit permission type");
            }
        }

        public static ExplicitPermissionTypeDto ToDto(this ExplicitPermissionType entity)
        {
            switch (entity)
            {
                case ExplicitPermissionType.WebLink:
                    return ExplicitPermissionTypeDto.Weblink;
                default:
                    throw new ArgumentException("Not supported explicit permission type");
            }
        }
    }
}
