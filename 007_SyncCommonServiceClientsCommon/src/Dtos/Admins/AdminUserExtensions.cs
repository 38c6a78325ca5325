/*
 * Converts admin users and their roles between the entity model and the service DTOs. The shared
 * contact conversions handle the contact fields in both directions, so only the external identity
 * and the role list are handled here. Each role goes through the two switch methods below, which
 * must name the same seven values as both role enums.
 */
using System;
using Sync.Common.Entities.Admins;
using Sync.Common.ServiceClients.Common.Dtos.Contacts;
using Sync.Common.Contracts;
using System.Linq;
namespace Sync.Common.ServiceClients.Common.Dtos.Admins
{
    public static class AdminUserExtensions
    {
        public static AdminUserDto ToDto(this Sync.Common.Entities.Admins.AdminUser adminUser)
        {
            Guard.NotNull(adminUser, "adminUser");

            // Casting to Contact binds the generic contact conversion, which creates the
            // AdminUserDto and fills the shared contact fields before the admin-only fields are
            // set.
            var dto = ((Sync.Common.Entities.Contacts.Contact)adminUser).ToDto<AdminUserDto>();

            dto.ExternalIdentity = adminUser.ExternalIdentity;
            // Roles must be non-null here, because Select throws ArgumentNullException on a null
            // source. ToArray converts every role immediately, so an unmapped role throws inside
            // this call.
            dto.Roles = adminUser.Roles.Select(role => role.ToDto()).ToArray();

            return dto;
        }

        public static Sync.Common.Entities.Admins.AdminUser ToEntity(this AdminUserDto adminUserDto)
        {
            Guard.NotNull(adminUserDto, "adminUserDto");

            // A null role list is passed on as null. Otherwise the Select is lazy, so each role is
            // converted only when the builder enumerates the sequence, and an unmapped value
            // throws at that point.
            return Sync.Common.Entities.Admins.AdminUser.GetBuilder()
                .FromContactDto(adminUserDto)
                .WithExternalIdentity(adminUserDto.ExternalIdentity)
                .WithRoles(adminUserDto.Roles != null ? adminUserDto.Roles.Select(role => role.ToEntity()) : null)
                .Build();
        }

        public static AdminUserRoleDto ToDto(this Sync.Common.Entities.Admins.AdminUserRole adminUserRole)
        {
            // Roles are mapped by member name, not by numeric value, so the two enums may order
            // their members differently. Any value outside the seven listed cases throws
            // ArgumentOutOfRangeException.
            switch (adminUserRole)
            {
                case Sync.Common.Entities.Admins.AdminUserRole.FileManagement:
                    return AdminUserRoleDto.FileManagement;
                case Sync.Common.Entities.Admins.AdminUserRole.Wipe:
                    return AdminUserRoleDto.Wipe;
                case Sync.Common.Entities.Admins.AdminUserRole.Lock:
                    return AdminUserRoleDto.Lock;
                case Sync.Common.Entities.Admins.AdminUserRole.AuditLog:
                    return AdminUserRoleDto.AuditLog;
                case Sync.Common.Entities.Admins.AdminUserRole.Organization:
                    return AdminUserRoleDto.Organization;
                case Sync.Common.Entities.Admins.AdminUserRole.OrganizationManagement:
                    return AdminUserRoleDto.OrganizationManagement;
                case Sync.Common.Entities.Admins.AdminUserRole.ClientManagement:
                    return AdminUserRoleDto.ClientManagement;
                default:
                    throw new ArgumentOutOfRangeException("adminUserRole");
            }
        }

        public static Sync.Common.Entities.Admins.AdminUserRole ToEntity(this AdminUserRoleDto adminUserRoleDto)
        {
            switch (adminUserRoleDto)
            {
                case AdminUserRoleDto.FileManagement:
                    return Sync.Common.Entities.Admins.AdminUserRole.FileManagement;
                case AdminUserRoleDto.Wipe:
                    return Sync.Common.Entities.Admins.AdminUserRole.Wipe;
                case AdminUserRoleDto.Lock:
                    return Sync.Common.Entities.Admins.AdminUserRole.Lock;
                case AdminUserRoleDto.AuditLog:
                    return Sync.Common.Entities.Admins.AdminUserRole.AuditLog;
                case AdminUserRoleDto.Organization:
                    return Sync.Common.Entities.Admins.AdminUserRole.Organization;
                case AdminUserRoleDto.OrganizationManagement:
                    return Sync.Common.Entities.Admins.AdminUserRole.OrganizationManagement;
                case AdminUserRoleDto.ClientManagement:
                    return Sync.Common.Entities.Admins.AdminUserRole.ClientManagement;
                default:
                    throw new ArgumentOutOfRangeException("adminUserRoleDto");
            }
        }
    }
}
