/*
 * Converts organizations between the entity and a flat DTO. ToDto copies the scalar settings, then
 * spreads the nested retention policy and admin into DTO fields when they exist. ToEntity rebuilds
 * both nested parts with builders. The directions are not exact mirrors: a null policy or admin
 * leaves its DTO fields at their defaults, and reading that DTO back gives non-null nested objects
 * built from those defaults.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Organizations;

namespace Sync.Common.ServiceClients.Common.Dtos.Organizations
{
    public static class OrganizationExtensions
    {
        public static OrganizationDto ToDto(this Organization organization)
        {
            Guard.NotNull(organization, "organization");

            // Scalar settings are copied every time; the nested parts are added below only when
            // they are present.
            var dto = new OrganizationDto
            {
                ID = organization.ID,
                DistinguishedName = organization.DistinguishedName,
                Email = organization.Email,
                CustomizationID = organization.CustomizationID,

                AntivirusScan = organization.AntivirusScan,
                AreNewExternalUsersAllowed = organization.AreNewExternalUsersAllowed,
                IsAdminFileManagementEnabled = organization.IsAdminFileManagementEnabled,
                IsFileServerSyncEnabled = organization.IsFileServerSyncEnabled,
                IsTest = organization.IsTest,
                PodID = organization.PodID,
                DesktopClientsLimit = organization.DesktopClientsLimit,
                MobileClientsLimit = organization.MobileClientsLimit,
            };

            // With no retention policy, the version count, version age, trash age and purge flag
            // fields keep the defaults of the DTO type.
            var retentionPolicy = organization.RetentionPolicy;
            if (retentionPolicy != null)
            {
                dto.VersionCountLimit = retentionPolicy.VersionCountLimit;
                dto.VersionAgeLimit = retentionPolicy.VersionAgeLimit;
                dto.TrashedFileAgeLimit = retentionPolicy.TrashedFileAgeLimit;
                dto.IsPurgeOnlyAllowedForAdmin = retentionPolicy.IsPurgeOnlyAllowedForAdmin;
            }

            // The admin's identity and disk usage are flattened into two DTO fields; a null admin
            // leaves both unset.
            var admin = organization.Admin;
            if (admin != null)
            {
                dto.AdminIdentity = admin.Identity;
                dto.AdminDiskUsageBytes = admin.DiskUsageBytes;
            }

            return dto;
        }

        public static Organization ToEntity(this OrganizationDto organizationDto)
        {
            Guard.NotNull(organizationDto, "organizationDto");

            // A RetentionPolicy and an Admin are always built, even when the DTO fields are unset.
            // The nested builders run as arguments, so they finish before the outer Build call.
            return Organization.GetBuilder()
                .WithID(organizationDto.ID)
                .WithDistinguishedName(organizationDto.DistinguishedName)
                .WithEmail(organizationDto.Email)
                .WithCustomizationID(organizationDto.CustomizationID)
                .WithAntivirusScan(organizationDto.AntivirusScan)
                .WithNewExternalUsersAllowed(organizationDto.AreNewExternalUsersAllowed)
                .WithAdminFileManagementEnabled(organizationDto.IsAdminFileManagementEnabled)
                .WithFileServerSyncEnabled(organizationDto.IsFileServerSyncEnabled)
                .WithTest(organizationDto.IsTest)
                .WithPodID(organizationDto.PodID)
                .WithDesktopClientsLimit(organizationDto.DesktopClientsLimit)
                .WithMobileClientsLimit(organizationDto.MobileClientsLimit)
                .WithRetentionPolicy(
                    RetentionPolicy.GetBuilder()
                        .WithVersionCountLimit(organizationDto.VersionCountLimit)
                        .WithVersionAgeLimit(organizationDto.VersionAgeLimit)
                        .WithTrashedFileAgeLimit(organizationDto.TrashedFileAgeLimit)
                        .WithPurgeOnlyAllowedForAdmin(organizationDto.IsPurgeOnlyAllowedForAdmin)
                        .Build())
                .WithAdmin(
                    Admin.GetBuilder()
                        .WithIdentity(organizationDto.AdminIdentity)
                        .WithDiskUsageBytes(organizationDto.AdminDiskUsageBytes)
                        .Build())
                .Build();
        }
    }
}
