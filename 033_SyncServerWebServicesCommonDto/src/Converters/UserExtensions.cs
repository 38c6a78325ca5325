/*
 * Converts users and their status, statistics and details records between entity and DTO shapes.
 * Outgoing user conversion starts from ToDto<UserDto>() and then sets the user-specific fields.
 * Incoming conversion seeds a User builder from the contact data and adds the same fields. Status
 * values go through the enum switches further down, where unlisted members throw
 * ArgumentOutOfRangeException. On the way in, missing nullable values get defaults: a null status
 * becomes Enabled, a null service status becomes Installed, and a null invite flag becomes false.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Users;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    public static class UserExtensions
    {
        public static UserDto ToDto(this User user)
        {
            // Guard rejects a null user before any of its members are read.
            Guard.NotNull(user, "user");
            // ReSharper disable PossibleInvalidOperationException
            var userDto = user.ToDto<UserDto>();
            // These assignments run after the generic conversion, so their values replace anything
            // that call put in the same fields.
            userDto.Type = user.Type.ToDto();
            userDto.OrganizationalUnitID = user.OrganizationalUnitID;
            userDto.Status = user.Status.ToDto();
            userDto.ServiceStatus = user.ServiceStatus.ToDto();
            userDto.CanInviteExternalUsers = user.CanInviteExternalUsers;
            userDto.LastPasswordChangeDate = user.LastPasswordChangeDate;
            return userDto;
        }

        /// <summary>
        /// The builder is filled from the shared contact data first, then the user-specific values,
        /// and Build runs last. Passing CanInviteExternalUsers through "?? false" means an omitted
        /// flag ends up as false, not as permission.
        /// </summary>
        public static User ToEntity(this UserDto userDto)
        {
            Guard.NotNull(userDto, "userDto");

            return User.GetBuilder()
                .FromContactDto(userDto)
                .WithType(userDto.Type.ToEntity())
                .WithOrganizationalUnitID(userDto.OrganizationalUnitID)
                .WithStatus(userDto.Status.ToEntity())
                .WithServiceStatus(userDto.ServiceStatus.ToEntity())
                .WithCanInviteExternalUsers(userDto.CanInviteExternalUsers ?? false)
                .WithLastPasswordChangeDate(userDto.LastPasswordChangeDate)
            // ReSharper restore PossibleInvalidOperationException
                .Build();
        }

        /// <summary>
        /// The parameter is non-nullable, so there is no default here. All four statuses map by
        /// name, and any other value throws.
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

        /// <summary>
        /// A missing status is read as Enabled rather than rejected. For example, null gives
        /// UserStatus.Enabled while Disabled gives Disabled. A DTO that leaves the status out
        /// therefore produces an enabled user.
        /// </summary>
        public static UserStatus ToEntity(this UserStatusDto? userStatusDto)
        {
            if (userStatusDto == null)
            {
                return UserStatus.Enabled;
            }

            switch (userStatusDto.Value)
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
        /// Null stays null. A set value is handed to the non-nullable switch below, so unlisted
        /// values still throw.
        /// </summary>
        public static UserServiceStatusDto? ToDto(this UserServiceStatus? userServiceStatus)
        {
            return userServiceStatus != null ? userServiceStatus.Value.ToDto() : (UserServiceStatusDto?)null;
        }

        /// <summary>
        /// The five service states map one to one by name.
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

        /// <summary>
        /// Unlike the ToDto direction, null becomes Installed here rather than null. A null service
        /// status sent through ToDto and back therefore returns as Installed.
        /// </summary>
        public static UserServiceStatus ToEntity(this UserServiceStatusDto? userServiceStatusDto)
        {
            return userServiceStatusDto != null ? userServiceStatusDto.Value.ToEntity() : UserServiceStatus.Installed;
        }

        /// <summary>
        /// This is the non-nullable switch used by the overload above. Any value outside the five
        /// cases throws.
        /// </summary>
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
        /// Only DiskUsageBytes is carried. The reverse conversion below copies the same single
        /// field, so a new statistic must be added to both methods.
        /// </summary>
        public static UserStatisticsDto ToDto(this UserStatistics userStatistics)
        {
            return new UserStatisticsDto
            {
                DiskUsageBytes = userStatistics.DiskUsageBytes
            };
        }

        public static UserStatistics ToEntity(this UserStatisticsDto userStatisticsDto)
        {
            return new UserStatistics
            {
                DiskUsageBytes = userStatisticsDto.DiskUsageBytes
            };
        }

        /// <summary>
        /// The three flags are copied by name, and ToEntity sets the same three through
        /// UserDetails.Builder. A flag added to one side only is dropped on the round trip.
        /// </summary>
        public static UserDetailsDto ToDto(this UserDetails userDetails)
        {
            return new UserDetailsDto
            {
                WebAppTourShown = userDetails.WebAppTourShown,
                WebAppHotFeaturesRevisionShown = userDetails.WebAppHotFeaturesRevisionShown,
                WebAppOfficeOnlineIntroShown = userDetails.WebAppOfficeOnlineIntroShown
            };
        }

        public static UserDetails ToEntity(this UserDetailsDto userDetails)
        {
            return new UserDetails.Builder()
                .WithWebAppHotFeaturesRevisionShown(userDetails.WebAppHotFeaturesRevisionShown)
                .WithWebAppTourShown(userDetails.WebAppTourShown)
                .WithWebAppOfficeOnlineIntroShown(userDetails.WebAppOfficeOnlineIntroShown)
                .Build();
        }

        /// <summary>
        /// Display name and password are assigned directly, and the service status goes through the
        /// ToDto overloads above.
        /// </summary>
        public static ExternalUserDetailsDto ToDto(this ExternalUserDetails userDetails)
        { 
            return new ExternalUserDetailsDto { DisplayName = userDetails.DisplayName, Password = userDetails.Password, ServiceStatus = userDetails.ServiceStatus.ToDto() };
        }

        /// <summary>
        /// The entity is built through its constructor with arguments in the order display name,
        /// password, service status. The service status goes through the ToEntity overloads above,
        /// so an unlisted value throws.
        /// </summary>
        public static ExternalUserDetails ToEntity(this ExternalUserDetailsDto userDetails)
        {
            return new ExternalUserDetails(userDetails.DisplayName, userDetails.Password, userDetails.ServiceStatus.ToEntity());
        }
    }
}
