using System;
using Permission = Sync.Common.Entities.Permissions.Permission;
using PermissionLevel = Sync.Common.Entities.Permissions.PermissionLevel;
using ShareDialogPermissionSortType = Sync.Common.Entities.Permissions.ShareDialogPermissionSortType;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// This class provides extension functions to work with permission dtos and entities.
    /// </summary>
    public static class PermissionExtensions
    {
        /// <summary>
        /// This function transforms the permission level dto to its entity representation.
        /// </summary>
        /// <param name="permissionLevelDto">The permission level dto.</param>
        /// <returns>The entity representation.</returns>
        public static PermissionLevel ToEntity( this Permissions.PermissionLevelDto permissionLevelDto )
        {
            switch ( permissionLevelDto )
            {
                case Permissions.PermissionLevelDto.Read:
                case Permissions.PermissionLevelDto.Preview:
                    return PermissionLevel.Read;
                case Permissions.PermissionLevelDto.Write:
                case Permissions.PermissionLevelDto.WriteOnly:
                    return PermissionLevel.Write;
                case Permissions.PermissionLevelDto.FullControl:
                    return PermissionLevel.FullControl;
                case Permissions.PermissionLevelDto.Owner:
                    return PermissionLevel.Owner;
                default:
                    throw new ArgumentOutOfRangeException( "permissionLevelDto" );
            }
        }

        /// <summary>
        /// This function transforms the permission level entity to its dto representation.
        /// </summary>
        /// <param name="permissionLevel">The permission level.</param>
        /// <returns>The dto representation.</returns>
        public static Permissions.PermissionLevelDto ToDto( this PermissionLevel permissionLevel )
        {
            switch ( permissionLevel )
            {
                case PermissionLevel.Read:
                    return Permissions.PermissionLevelDto.Read;
                case PermissionLevel.Write:
                    return Permissions.PermissionLevelDto.Write;
                case PermissionLevel.FullControl:
                    return Permissions.PermissionLevelDto.FullControl;
                case PermissionLevel.Owner:
                    return Permissions.PermissionLevelDto.Owner;
                default:
                    throw new ArgumentOutOfRangeException( "permissionLevel" );
            }
        }

        /// <summary>
        /// This function transforms permissions sort type from enum to entity.
        /// </summary>
        /// <param name="permissions3SortType"> The permissions3 sort type </param>
        /// <returns>The entity representation.</returns>
        public static ShareDialogPermissionSortType ToEntity( this Permissions.Permissions3SortTypeDto permissions3SortType )
        {
            switch ( permissions3SortType )
            {
                case Permissions.Permissions3SortTypeDto.GranteeDisplayName:
                    return ShareDialogPermissionSortType.GranteeDisplayName;
                case Permissions.Permissions3SortTypeDto.Level:
                    return ShareDialogPermissionSortType.Level;
                default:
                    throw new ArgumentOutOfRangeException( "permissions3SortType" );
            }
        }

        /// <summary>
        /// This function transforms permissions sort type from entity to enum.
        /// </summary>
        /// <param name="shareDialogPermissionSortType"> The share dialog permission sort type </param>
        /// <returns>The dto representation.</returns>
        public static Permissions.Permissions3SortTypeDto ToDto( this ShareDialogPermissionSortType shareDialogPermissionSortType )
        {
            switch ( shareDialogPermissionSortType )
            {
                case ShareDialogPermissionSortType.GranteeDisplayName:
                    return Permissions.Permissions3SortTypeDto.GranteeDisplayName;
                case ShareDialogPermissionSortType.Level:
                    return Permissions.Permissions3SortTypeDto.Level;
                default:
                    throw new ArgumentOutOfRangeException( "shareDialogPermissionSortType" );
            }
        }
    }
}
