/*
 * Immutable organization settings with a fluent Builder for creating and editing them. Only the
 * distinguished name is required. Every other setting, including the nested RetentionPolicy and
 * Admin, is optional and may be null. To change an existing organization, call ToBuilder, apply
 * With methods, then Build; this produces a new Organization and runs the constructor's guard
 * again. The original object is never modified, since every property has a private setter.
 */
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Organizations
{
    public class Organization
    {
        public Organization(
            int? id, string distinguishedName, string email, string customizationID, 
            string antivirusScan, bool? areNewExternalUsersAllowed, bool? isAdminFileManagementEnabled, 
            bool? isFileServerSyncEnabled, bool? isTest, RetentionPolicy retentionPolicy = null,
            Admin admin = null, string podID = null, int? desktopClientsLimit = null, int? mobileClientLimit = null)
        {
            // This is the only validated argument, and the guard covers both null and empty. A
            // fresh builder that never calls WithDistinguishedName reaches this check with null
            // when Build runs.
            Guard.NotNullOrEmpty(distinguishedName, "distinguishedName");

            ID = id;
            DistinguishedName = distinguishedName;
            Email = email;
            CustomizationID = customizationID;
            AntivirusScan = antivirusScan;
            AreNewExternalUsersAllowed = areNewExternalUsersAllowed;
            IsAdminFileManagementEnabled = isAdminFileManagementEnabled;
            IsFileServerSyncEnabled = isFileServerSyncEnabled;
            IsTest = isTest;
            RetentionPolicy = retentionPolicy;
            Admin = admin;
            PodID = podID;
            DesktopClientsLimit = desktopClientsLimit;
            MobileClientsLimit = mobileClientLimit;
        }

        /// <summary>
        /// ID is nullable and nothing in this class requires it to be set.
        /// </summary>
        public int? ID { get; private set; }
        public string DistinguishedName { get; private set; }
        public string Email { get; private set; }
        public string CustomizationID { get; private set; }
        public string AntivirusScan { get; private set; }
        public bool? AreNewExternalUsersAllowed { get; private set; }
        public bool? IsAdminFileManagementEnabled { get; private set; }
        public bool? IsFileServerSyncEnabled { get; private set; }
        public bool? IsTest { get; private set; }
        public RetentionPolicy RetentionPolicy { get; private set; }
        public Admin Admin { get; private set; }
        public string PodID { get; private set; }
        public int? DesktopClientsLimit { get; private set; }
        public int? MobileClientsLimit { get; private set; }

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        /// <summary>
        /// Mutable staging area mirroring every Organization property. Each With method overwrites
        /// one field and returns the same builder so calls can chain. Nothing is validated until
        /// Build.
        /// </summary>
        public class Builder
        {
            private int? id;
            private string distinguishedName;
            private string email;
            private string customizationID;
            private string antivirusScan;
            private bool? areNewExternalUsersAllowed;
            private bool? isAdminFileManagementEnabled;
            private bool? isFileServerSyncEnabled;
            private bool? isTest;
            private RetentionPolicy retentionPolicy;
            private Admin admin;
            private string podID;
            private int? desktopClientsLimit;
            private int? mobileClientsLimit;

            public Builder()
            {
            }

            /// <summary>
            /// Seeds every field from the given organization so settings that are not changed carry
            /// over; the source organization itself is guarded against null.
            /// </summary>
            public Builder(Organization organization)
            {
                Guard.NotNull(organization, "organization");

                id = organization.ID;
                distinguishedName = organization.DistinguishedName;
                email = organization.Email;
                customizationID = organization.CustomizationID;
                antivirusScan = organization.AntivirusScan;
                areNewExternalUsersAllowed = organization.AreNewExternalUsersAllowed;
                isAdminFileManagementEnabled = organization.IsAdminFileManagementEnabled;
                isFileServerSyncEnabled = organization.IsFileServerSyncEnabled;
                isTest = organization.IsTest;
                // These are reference copies, so a rebuilt organization shares the same
                // RetentionPolicy and Admin objects with its source unless WithRetentionPolicy or
                // WithAdmin replaces them.
                retentionPolicy = organization.RetentionPolicy;
                admin = organization.Admin;
                podID = organization.PodID;
                desktopClientsLimit = organization.DesktopClientsLimit;
                mobileClientsLimit = organization.MobileClientsLimit;
            }

            public Builder WithID(int? id)
            {
                this.id = id;

                return this;
            }

            public Builder WithDistinguishedName(string distinguishedName)
            {
                this.distinguishedName = distinguishedName;

                return this;
            }

            public Builder WithEmail(string email)
            {
                this.email = email;

                return this;
            }

            public Builder WithCustomizationID(string customizationID)
            {
                this.customizationID = customizationID;

                return this;
            }

            public Builder WithAntivirusScan(string antivirusScan)
            {
                this.antivirusScan = antivirusScan;

                return this;
            }

            /// <summary>
            /// Typed overload: it converts the tag with GetStringValue and stores the resulting
            /// string through the string overload, so both forms end in the same field.
            /// </summary>
            public Builder WithAntivirusScan(AntivirusScanTag antivirusScan)
            {
                return WithAntivirusScan(antivirusScan.GetStringValue());
            }

            public Builder WithNewExternalUsersAllowed(bool? areNewExternalUsersAllowed)
            {
                this.areNewExternalUsersAllowed = areNewExternalUsersAllowed;

                return this;
            }

            public Builder WithAdminFileManagementEnabled(bool? isAdminFileManagementEnabled)
            {
                this.isAdminFileManagementEnabled = isAdminFileManagementEnabled;

                return this;
            }

            public Builder WithFileServerSyncEnabled(bool? isFileServerSyncEnabled)
            {
                this.isFileServerSyncEnabled = isFileServerSyncEnabled;

                return this;
            }

            /// <summary>
            /// Passing null clears a value copied in by the seeding constructor, as with every
            /// nullable With method here.
            /// </summary>
            public Builder WithTest(bool? isTest)
            {
                this.isTest = isTest;

                return this;
            }

            public Builder WithRetentionPolicy(RetentionPolicy retentionPolicy)
            {
                this.retentionPolicy = retentionPolicy;

                return this;
            }

            public Builder WithAdmin(Admin admin)
            {
                this.admin = admin;

                return this;
            }

            public Builder WithPodID(string podID)
            {
                this.podID = podID;

                return this;
            }

            public Builder WithDesktopClientsLimit(int? desktopClientsLimit)
            {
                this.desktopClientsLimit = desktopClientsLimit;

                return this;
            }

            public Builder WithMobileClientsLimit(int? mobileClientsLimit)
            {
                this.mobileClientsLimit = mobileClientsLimit;

                return this;
            }

            /// <summary>
            /// Each call creates a new Organization, so one builder can build several instances,
            /// and later With calls do not affect organizations already built.
            /// </summary>
            public Organization Build()
            {
                // Arguments are positional and must follow the constructor's order. The
                // mobileClientsLimit field lands in the parameter named mobileClientLimit, which
                // sets MobileClientsLimit.
                return new Organization(
                    id, distinguishedName, email, customizationID, 
                    antivirusScan, areNewExternalUsersAllowed, isAdminFileManagementEnabled,
                    isFileServerSyncEnabled, isTest, retentionPolicy, admin, podID, 
                    desktopClientsLimit, mobileClientsLimit);
            }
        }
    }
}
