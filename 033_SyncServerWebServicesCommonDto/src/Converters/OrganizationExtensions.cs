/*
 * Converts organizations between the entity model and the flat organization DTO, in both
 * directions. ToDto copies the scalar settings, then flattens the optional retention policy and
 * admin into plain DTO fields, but only when each one is present. ToEntity does the reverse: it
 * rebuilds the organization through its builder and always creates nested retention policy and
 * admin objects from those flat fields. So an organization with no policy or admin comes back,
 * after a round trip, with both objects built from whatever the DTO fields held.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Organizations;
using Sync.Server.WebServices.Common.Dto.Organizations;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// This class provides extension functions to work with organization dtos and entities.
    /// </summary>
    public static class OrganizationExtensions
    {
        /// <summary>
        /// This function transforms the organization entity to its dto representation.
        /// </summary>
        /// <param name="organization">The organization - must not be null.</param>
        /// <returns>The dto representation.</returns>
        public static OrganizationDto ToDto( this Organization organization )
        {
            // Null is rejected here, before any property access, rather than failing later inside
            // the initializer.
            Guard.NotNull( organization, "organization" );

            var organizationDto = new OrganizationDto
            {
                ID = organization.ID,
                DistinguishedName = organization.DistinguishedName,
                Email = organization.Email,
                CustomizationID = organization.CustomizationID,
                AreNewExternalUsersAllowed = organization.AreNewExternalUsersAllowed,
                IsAdminFileManagementEnabled = organization.IsAdminFileManagementEnabled,
                IsFileServerSyncEnabled = organization.IsFileServerSyncEnabled,
                IsTest = organization.IsTest
            };

            // With no retention policy, the four retention fields keep the DTO's default values,
            // because the DTO has no separate "no policy" marker.
            if ( organization.RetentionPolicy != null )
            {
                organizationDto.VersionCountLimit = organization.RetentionPolicy.VersionCountLimit;
                organizationDto.VersionAgeLimit = organization.RetentionPolicy.VersionAgeLimit;
                organizationDto.TrashedFileAgeLimit = organization.RetentionPolicy.TrashedFileAgeLimit;
                organizationDto.IsPurgeOnlyAllowedForAdmin = organization.RetentionPolicy.IsPurgeOnlyAllowedForAdmin;
            }

            // Only the admin's identity and disk usage cross into the DTO; no other admin data is
            // carried, and both fields stay at their defaults when there is no admin.
            if ( organization.Admin != null )
            {
                organizationDto.AdminIdentity = organization.Admin.Identity;
                organizationDto.AdminDiskUsageBytes = organization.Admin.DiskUsageBytes;
            }

            return organizationDto;
        }

        /// <summary>
        /// This function transforms the organization dto to its entity representation.
        /// </summary>
        /// <param name="organizationDto">The organization dto - must not be null.</param>
        /// <returns>The entity representation.</returns>
        public static Organization ToEntity( this OrganizationDto organizationDto )
        {
            // The guard keeps a null DTO from reaching the builder chain.
            Guard.NotNull( organizationDto, "organizationDto" );

            // The retention policy and admin builders run before the outer Build, whether or not
            // the DTO's fields were ever filled from a real policy or admin.
            return Organization
                .GetBuilder()
                .WithID( organizationDto.ID )
                .WithDistinguishedName( organizationDto.DistinguishedName )
                .WithEmail( organizationDto.Email )
                .WithCustomizationID( organizationDto.CustomizationID )
                .WithNewExternalUsersAllowed( organizationDto.AreNewExternalUsersAllowed )
                .WithAdminFileManagementEnabled( organizationDto.IsAdminFileManagementEnabled )
                .WithFileServerSyncEnabled( organizationDto.IsFileServerSyncEnabled )
                .WithTest( organizationDto.IsTest )
                .WithRetentionPolicy
                (
                    RetentionPolicy
                        .GetBuilder()
                        .WithVersionCountLimit( organizationDto.VersionCountLimit )
                        .WithVersionAgeLimit( organizationDto.VersionAgeLimit )
                        .WithTrashedFileAgeLimit( organizationDto.TrashedFileAgeLimit )
                        .WithPurgeOnlyAllowedForAdmin( organizationDto.IsPurgeOnlyAllowedForAdmin )
                        .Build()
                )
                .WithAdmin
                (
                    Admin
                        .GetBuilder()
                        .WithIdentity( organizationDto.AdminIdentity )
                        .WithDiskUsageBytes( organizationDto.AdminDiskUsageBytes )
                        .Build()
                )
                .Build();
        }
    }
}
