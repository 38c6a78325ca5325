/*
 * Holds the four dependencies that a WelcomeTourConfiguration needs and passes them to a new
 * instance on each Create call. Callers therefore get a fresh configuration without having to
 * supply those dependencies themselves.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application.Impl
{
    public class WelcomeTourConfigurationFactory : IWelcomeTourConfigurationFactory
    {
        private readonly ISyncFolderPathStartupValidator syncFolderPathValidator;
        private readonly IDesktopApplicationService applicationService;
        private readonly IApplicationSettingsManager applicationSettingsManager;
        private readonly IConfigurationManager configurationManager;

        /// <summary>
        /// Every dependency goes through Guard.NotNull here, so a misconfigured container is caught
        /// when the factory is built rather than on the first Create.
        /// </summary>
        public WelcomeTourConfigurationFactory(
            ISyncFolderPathStartupValidator syncFolderPathValidator,
            IDesktopApplicationService applicationService,
            IApplicationSettingsManager applicationSettingsManager,
            IConfigurationManager configurationManager)
        {
            Guard.NotNull(syncFolderPathValidator, "syncFolderPathValidator");
            Guard.NotNull(applicationService, "applicationService");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            Guard.NotNull(configurationManager, "configurationManager");

            this.syncFolderPathValidator = syncFolderPathValidator;
            this.applicationService = applicationService;
            this.applicationSettingsManager = applicationSettingsManager;
            this.configurationManager = configurationManager;
        }

        /// <summary>
        /// Returns a new object on every call. Successive instances share the same dependency
        /// objects.
        /// </summary>
        public WelcomeTourConfiguration Create()
        {
            return new WelcomeTourConfiguration(syncFolderPathValidator, applicationService, applicationSettingsManager, configurationManager);
        }
    }
}
