/*
 * Supplies the personalization database configuration, pointing it at the user data folder read
 * from the configuration manager.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public sealed class PersonalizationDbConfigurationProvider : IPersonalizationDbConfigurationProvider
    {
        private readonly IConfigurationManager configurationManager;

        public PersonalizationDbConfigurationProvider(IConfigurationManager configurationManager)
        {
            Guard.NotNull(configurationManager, "configurationManager");

            this.configurationManager = configurationManager;
        }

        public PersonalizationDbConfiguration Configuration
        {
            get
            {
                // Builds a new configuration on every read, so if AppDataUserDataFolderPath
                // changes, the next access sees the new folder.
                return new PersonalizationDbConfiguration(this.configurationManager.AppDataUserDataFolderPath);
            }
        }
    }
}
