using System;
using System.IO;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;

namespace Sync.Desktop.Core.Configuration.Impl
{
    /// <summary>
    /// Manager for configuration access. Can be used for updating configuration values.
    /// </summary>
    public sealed class ConfigurationManager : Service, IConfigurationManager, IConfigurationProvider
    {
        private const string UsersFolderName = "Users";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ILocalConfigurationRepository localConfigurationRepository;
        private readonly IDefaultConfigurationProvider defaultConfigurationProvider;

        private bool isInitialized;
        private Configuration configuration = new Configuration();

        /// <summary>
        /// Raised when local configuration is updated.
        /// </summary>
        public event EventHandler LocalConfigurationUpdated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationManager"/> class.
        /// </summary>
        /// <param name="localConfigurationRepository">Local configuration repository implementation.</param>
        /// <param name="defaultConfigurationProvider">Default configuration provider.</param>
        public ConfigurationManager(ILocalConfigurationRepository localConfigurationRepository, IDefaultConfigurationProvider defaultConfigurationProvider)
        {
            Guard.NotNull(localConfigurationRepository, "localConfigurationRepository");
            Guard.NotNull(defaultConfigurationProvider, "defaultConfigurationProvider");

            this.localConfigurationRepository = localConfigurationRepository;
            this.defaultConfigurationProvider = defaultConfigurationProvider;
        }

        /// <summary>
        /// Gets the currently active configuration.
        /// </summary>
        public IConfiguration CurrentConfiguration
        {
            get
            {
                EnsureInitialized();
                return configuration;
            }
        }

        /// <summary>
        /// Gets the current user type.
        /// </summary>
        public ContactType? CurrentUserType
        {
            get
            {
                EnsureInitialized();
                return configuration.User.ContactType;
            }
        }

        /// <summary>
        /// Gets the location of the data folder of current client.
        /// Files and folders that will be placed at this location are:
        /// 1. Hidden file that keeps track of network sync folders.
        /// 2. Folders with user IDs, one folder for each logged user.
        /// 3. Local client configuration.
        /// </summary>
        public string ApplicationDataFolderPath
        {
            get
            {
                EnsureInitialized();
                return configuration.Client.DataFolderPath;
            }
        }

        /// <summary>
        /// Gets the location of the data folder of current user in current client.
        /// </summary>
        public string AppDataUserDataFolderPath
        {
            get
            {
                EnsureInitialized();
                if (configuration.User == null || configuration.User.UserID == null)
                {
                    throw new ConfigurationException("User ID is not set.");
                }

                return Path.Combine(
                    configuration.Client.DataFolderPath, UsersFolderName, ((Identity)configuration.User.UserID).Value.ToUpper());
            }
        }

        /// <summary>
        /// Gets the location of the Desktop Sync folder on the machine
        /// of the user, e.g. /user/public_clouds/Desktop Sync.
        /// </summary>
        public string SyncFolderPath
        {
            get
            {
                EnsureInitialized();
                return configuration.Client.SyncFolderPath;
            }
        }

        /// <summary>
        /// Gets a value indicating if the client has some credentials.
        /// </summary>
        public bool HasCredentials
        {
            get
            {
                EnsureInitialized();
                return configuration.User.Credentials != null;
            }
        }

        /// <summary>
        /// Gets a value indicating if the sync folder is being remapped to a new location.
        /// </summary>
        public bool IsBeingRemapped
        {
            get
            {
                EnsureInitialized();
                return !string.IsNullOrWhiteSpace(configuration.Client.RemapSyncFolderPath);
            }
        }

        /// <summary>
        /// Sets the desktop sync folder path location.
        /// </summary>
        /// <param name="path">
        /// The new location path.
        /// </param>
        public void SetSyncFolderPath(string path)
        {
            Guard.NotNullOrEmpty(path, "path");
            EnsureInitialized();

            localConfigurationRepository.SaveSyncFolder(path);
            lock (Lock)
            {
                configuration = configuration.CopyWithNewClientConfiguration(configuration.Client.CopyWithSyncFolderPath(path));
            }
        }

        /// <summary>
        /// Sets the notifications enabled.
        /// </summary>
        /// <remarks>Method saves data to file.</remarks>
        /// <param name="areNotificationsEnabled">if set to <c>true</c> notifications are enabled.</param>
        public void SetNotificationsEnabled(bool areNotificationsEnabled)
        {
            EnsureInitialized();

            lock (Lock)
            {
                configuration = configuration.CopyWithNewClientConfiguration(configuration.Client.CopyWithNotificationsEnabled(areNotificationsEnabled));
            }
            SaveLocalConfiguration();
        }
         
        /// <summary>
        /// Sets the product tips enabled.
        /// </summary>
        /// <remarks>Method saves data to file.</remarks>
        /// <param name="areProductTipsEnabled">if set to <c>true</c> product tips are enabled.</param>
        public void SetProductTipsEnabled(bool areProductTipsEnabled)
        {
            EnsureInitialized();

            lock (Lock)
            {
                configuration = configuration.CopyWithNewClientConfiguration(configuration.Client.CopyWithProductTipsEnabled(areProductTipsEnabled));
            }
            SaveLocalConfiguration();
        }

        /// <summary>
        /// Sets the speed limits.
        /// </summary>
        /// <param name="speedLimits">The speed limits.</param>
        /// <remarks>Method saves data to file.</remarks>
        public void SetSpeedLimits(SpeedLimits speedLimits)
        {
            Guard.NotNull(speedLimits, "speedLimits");
            EnsureInitialized();

            lock (Lock)
            {
                configuration = configuration.CopyWithNewClientConfiguration(configuration.Client.CopyWithNewSpeedLimits(speedLimits));
            }
            this.SaveLocalConfiguration();
        }

        /// <summary>
        /// Loads the local configuration.
        /// </summary>
        public void LoadLocalConfiguration()
        {
            lock (Lock)
            {
                EnsureInitialized();

                LocalConfiguration loaded;
                try
                {
                    loaded = localConfigurationRepository.LoadConfiguration(configuration.Client);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Cannot load local configuration.");
                    return;
                }

                if (loaded != null)
                {
                    configuration = configuration.CopyWithNewLocalConfiguration(loaded);
                }
            }
        }

        /// <summary>
        /// Drops the local configuration by deleting file that persisted configuration data.
        /// </summary>
        public void DropLocalConfiguration()
        {
            localConfigurationRepository.DropLocalConfiguration();
        }

        /// <summary>
        /// Sets the service configuration.
        /// </summary>
        /// <param name="serviceConfiguration">The service configuration.</param>
        /// <exception cref="ArgumentNullException">If service configuration argument is null.</exception>
        public void SetServiceConfiguration(ServiceConfiguration serviceConfiguration)
        {
            Guard.NotNull(serviceConfiguration, "serviceConfiguration");

            lock (Lock)
            {
                EnsureInitialized();
                configuration = configuration.CopyWithNewServiceConfiguration(serviceConfiguration);
            }
        }

        /// <summary>
        /// Resets the service configuration to null value.
        /// </summary>
        public void ResetServiceConfiguration()
        {
            lock (Lock)
            {
                EnsureInitialized();
                configuration = configuration.CopyWithNewServiceConfiguration(null);
            }
        }

        /// <summary>
        /// Sets the user configuration.
        /// </summary>
        /// <param name="userConfiguration">The user configuration.</param>
        public void SetUserConfiguration(UserConfiguration userConfiguration)
        {
            Guard.NotNull(userConfiguration, "userConfiguration");

            lock (Lock)
            {
                EnsureInitialized();
                configuration = configuration.CopyWithNewUserConfiguration(userConfiguration);
            }
        }

        /// <summary>
        /// Saves the local configuration.
        /// </summary>
        public void SaveLocalConfiguration()
        {
            lock (Lock)
            {
                EnsureInitialized();

                var localConfiguration = new LocalConfiguration(
                    configuration.Client.IsFirstRun ? configuration.Client.CopyWithFirstRun(false) : configuration.Client, configuration.User, configuration.Service);
                localConfigurationRepository.SaveConfiguration(localConfiguration);
            }

            if (LocalConfigurationUpdated != null)
            {
                LocalConfigurationUpdated(this, EventArgs.Empty);
            }
        }

        private void EnsureInitialized()
        {
            if (!isInitialized)
            {
                lock (Lock)
                {
                    if (isInitialized)
                    {
                        return;
                    }

                    DefaultConfiguration configuration = defaultConfigurationProvider.GetConfiguration();
                    this.configuration = this.configuration.CopyWithNewClientConfiguration(ClientConfiguration.CreateDefaultConfiguration(
                        configuration.DataFolderPath, 
                        configuration.SyncFolderPath, 
                        configuration.AreNotificationsEnabled,
                        configuration.AreProductTipsEnabled));
                    isInitialized = true;
                }
            }
        }
    }
}
