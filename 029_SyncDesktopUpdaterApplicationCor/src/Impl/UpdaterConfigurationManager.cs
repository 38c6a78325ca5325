/*
 * Builds the updater configuration on first use and returns that same instance on every later
 * read. The configuration combines the update service certificate and customization ID from the
 * shared resources, an OS string chosen from the running platform, the main-app application type
 * and the client update infos storage path from the application info provider. The first read of
 * Configuration calls the virtual CreateConfiguration, which in turn calls the virtual GetOSType,
 * so a subclass can replace either step.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Sync.Common.Contracts;
using Sync.Desktop.Resources;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Entities;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
    /// <summary>
    /// responsible for creating and mantaining the Updater configuration
    /// </summary>
    public class UpdaterConfigurationManager : IUpdaterConfigurationManager
    {
        /// <summary>
        /// This is the source of the storage path put into the configuration, and the constructor
        /// checks it for null so that the later lazy creation can rely on it.
        /// </summary>
        private readonly IApplicationInfoProvider applicationInfoProvider;

        /// <summary>
        /// Configuration Values
        /// </summary>
        private UpdaterConfiguraton configuration;

        public UpdaterConfigurationManager(IApplicationInfoProvider applicationInfoProvider)
        {
            Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");
            this.applicationInfoProvider = applicationInfoProvider;
        }

        /// <summary>
        /// interface to the Updater Configuration values
        /// </summary>
        public UpdaterConfiguraton Configuration
        {
            get
            {
                // The configuration is built only when the field is still null. If creation
                // throws, the field stays null and the next read tries again.
                if (this.configuration == null)
                {
                    this.configuration = this.CreateConfiguration();
                }

                return this.configuration;
            }
        }

        /// <summary>
        /// Creates the Configuration
        /// </summary>
        protected virtual UpdaterConfiguraton CreateConfiguration()
        {
            return new UpdaterConfiguraton(new X509Certificate2[] { new X509Certificate2(CommonResources.UpdateServiceCertificate) }, CommonResources.CustomizationID, this.GetOSType(), ApplicationType.MAIN_APP, this.applicationInfoProvider.GetClientUpdateInfosStoragePath());
        }

        /// <summary>
        /// Returns the os type that is sent to the update service webservice
        /// </summary>
        protected virtual String GetOSType()
        {
            PlatformID currentPlatform = Environment.OSVersion.Platform;
            switch (currentPlatform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                    return "windows";
                // Unix and MacOSX both map to "macosx". Any platform not listed throws, so the
                // first read of Configuration fails on such a system.
                case PlatformID.Unix:
                    return "macosx";
                case PlatformID.MacOSX:
                    return "macosx";
                default:
                    throw new InvalidOperationException("Unknown os type");
            }
        }
    }
}
