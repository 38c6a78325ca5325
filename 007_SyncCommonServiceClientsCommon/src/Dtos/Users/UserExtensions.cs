/*
 * Converts users between entity and DTO by adding user fields on top of the shared contact
 * mapping. It also holds one-to-one mappings for user status and service status, and a statistics
 * conversion. ToDto fills every user field. ToEntity needs type, status and service status, and
 * accepts the other user fields being absent.
 */
using System;
using Sync.Common.ServiceClients.Common.Dtos.Contacts;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Users;

namespace Sync.Common.ServiceClients.Common.Dtos.Users
{
    public static class UserExtensions
    {
        public static UserDto ToDto(this User user)
        {
            Guard.NotNull(user, "user");

            // The generic contact mapping creates the UserDto and fills the inherited fields
            // first; the lines below add the fields that only users have.
            var dto = user.ToDto<UserDto>();
            dto.Type = user.Type.ToDto();
            dto.OrganizationalUnitID = user.OrganizationalUnitID;
            dto.Status = user.Status.ToDto();
            dto.ServiceStatus = user.ServiceStatus.ToDto();
            dto.CanInviteExternalUsers = user.CanInviteExternalUsers;
            dto.LastPasswordChangeDate = user.LastPasswordChangeDate;

            return dto;
        }

        /// <summary>
        /// Type, status and service status are guarded and then unwrapped with .Value, because they
        /// convert through non-nullable enums. For example, a DTO with Status Enabled,
        /// ServiceStatus Installed and no CanInviteExternalUsers yields an enabled, installed user
        /// whose invite flag is false.
        /// </summary>
        public static User ToEntity(this UserDto userDto)
        {
            Guard.NotNull(userDto, "userDto");
            Guard.NotNull(userDto.Type, "userDto", "userDto.Type != null");
            Guard.NotNull(userDto.Status, "userDto", "userDto.Status != null");
            Guard.NotNull(userDto.ServiceStatus, "userDto", "userDto.ServiceStatus != null");

            // FromContactDto seeds the builder with the inherited contact fields before the user
            // fields are added. The organizational unit ID and last password change date stay
            // nullable.
            return User.GetBuilder().FromContactDto(userDto)
                .WithType(userDto.Type.Value.ToEntity())
                .WithOrganizationalUnitID(userDto.OrganizationalUnitID)
                .WithStatus(userDto.Status.Value.ToEntity())
                .WithServiceStatus(userDto.ServiceStatus.Value.ToEntity())
                .WithCanInviteExternalUsers(userDto.CanInviteExternalUsers.GetValueOrDefault())
                .WithLastPasswordChangeDate(userDto.LastPasswordChangeDate)
                .Build();
        }

        /// <summary>
        /// Each user status maps to the same name, and unnamed values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static UserStatusDto ToDto(this UserStatus userStatus)
        {
            switch (userStatus)
            {
                case UserStatus.Pending:
                    return UserStatusDto.Pending;
                case UserStatus.Enabled:
                    return UserStatusDto.Enabled;
                case UserStatus.Disabled:
                    return UserStatusDto.Disabled;
                case UserStatus.Deleted:
                    return UserStatusDto.Deleted;
                default:
                    throw new ArgumentOutOfRangeException("userStatus");
            }
        }

        public static UserStatus ToEntity(this UserStatusDto userStatusDto)
        {
            switch (userStatusDto)
            {
                case UserStatusDto.Pending:
                    return UserStatus.Pending;
                case UserStatusDto.Enabled:
                    return UserStatus.Enabled;
                case UserStatusDto.Disabled:
                    return UserStatus.Disabled;
                case UserStatusDto.Deleted:
                    return UserStatus.Deleted;
                default:
                    throw new ArgumentOutOfRangeException("userStatusDto");
            }
        }

        /// <summary>
        /// Five service states map by name in both directions. Adding a state needs a case in each
        /// method, or conversion throws.
        /// </summary>
        public static UserServiceStatusDto ToDto(this UserServiceStatus userServiceStatus)
        {
            switch (userServiceStatus)
            {
                case UserServiceStatus.NotInstalled:
                    return UserServiceStatusDto.NotInstalled;
                case UserServiceStatus.PendingAdminApproval:
                    return UserServiceStatusDto.PendingAdminApproval;
                case UserServiceStatus.PendingSignup:
                    return UserServiceStatusDto.PendingSignup;
                case UserServiceStatus.Installed:
                    return UserServiceStatusDto.Installed;
                case UserServiceStatus.Uninstalled:
                    return UserServiceStatusDto.Uninstalled;
                default:
                    throw new ArgumentOutOfRangeException("userServiceStatus");
            }
        }

        public static UserServiceStatus ToEntity(this UserServiceStatusDto userServiceStatusDto)
        {
            switch (userServiceStatusDto)
            {
                case UserServiceStatusDto.NotInstalled:
                    return UserServiceStatus.NotInstalled;
                case UserServiceStatusDto.PendingAdminApproval:
                    return UserServiceStatus.PendingAdminApproval;
                case UserServiceStatusDto.PendingSignup:
                    return UserServiceStatus.PendingSignup;
                case UserServiceStatusDto.Installed:
                    return UserServiceStatus.Installed;
                case UserServiceStatusDto.Uninstalled:
                    return UserServiceStatus.Uninstalled;
                default:
                    throw new ArgumentOutOfRangeException("userServiceStatusDto");
            }
        }

        /// <summary>
        /// Statistics carry only disk usage bytes, copied straight across.
        /// </summary>
        public static UserStatistics ToEntity(this UserStatisticsDto userStatisticsDto)
        {
            Guard.NotNull(userStatisticsDto, "userStatisticsDto");

            return new UserStatistics
            {
                DiskUsageBytes = userStatisticsDto.DiskUsageBytes,
            };
        }
    }
}
