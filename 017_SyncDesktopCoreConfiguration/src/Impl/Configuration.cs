using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration.Impl.Local;

namespace Sync.Desktop.Core.Configuration.Impl
{
    /// <summary>
    /// Configuration of application settings, user settings and connection settings.
    /// </summary>
    public class Configuration : ICloneable, IConfiguration
    {
        /// <summary>
        /// Gets a value indicating whether the configuration is in a complete state (all configuration values are set).
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return User != null && Client != null;
            }
        }

        /// <summary>
        /// Gets the client configuration.
        /// </summary>
        public ClientConfiguration Client { get; private set; }

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        public UserConfiguration User { get; private set; }

        /// <summary>
        /// Gets the service configuration.
        /// </summary>
        public ServiceConfiguration Service { get; private set; }

        /// <summary>
        /// Duplicates this instance.
        /// </summary>
        /// <returns>A copy of configuration instance.</returns>
        public Configuration Clone()
        {
            return new Configuration
            {
                User = this.User,
                Client = this.Client,
                Service = this.Service
            };
        }

        /// <summary>
        /// Creates a copy of this configuration, using the supplied client configuration.
        /// </summary>
        /// <param name="clientConfiguration">The new client configuration.</param>
        /// <returns>A copy of configuration instance with updated client configuration.</returns>
        public Configuration CopyWithNewClientConfiguration(ClientConfiguration clientConfiguration)
        {
            Configuration configuration = this.Clone();
            configuration.Client = clientConfiguration;

            return configuration;
        }

        /// <summary>
        /// Copies the configuration with new local configuration.
        /// </summary>
        /// <param name="localConfiguration">The new local configuration.</param>
        /// <returns>Configuration with updated values form local configuration.</returns>
        /// <exception cref="ArgumentNullException">If local configuration is null.</exception>
        public Configuration CopyWithNewLocalConfiguration(LocalConfiguration localConfiguration)
        {
            Guard.NotNull(localConfiguration, "localConfiguration");

            Configuration configuration = this.Clone();
            configuration.User = localConfiguration.UserConfiguration;
            configuration.Client = localConfiguration.ClientConfiguration;
            configuration.Service = localConfiguration.ServiceConfiguration;

            return configuration;
        }

        /// <summary>
        /// Copies the configuration with new user configuration.
        /// </summary>
        /// <param name="userConfiguration">The new user configuration.</param>
        /// <returns>Configuration with updated user configuration.</returns>
        public Configuration CopyWithNewUserConfiguration(UserConfiguration userConfiguration)
        {
            Configuration configuration = this.Clone();
            configuration.User = userConfiguration;

            return configuration;
        }

        /// <summary>
        /// Copies the configuration with new service configuration.
        /// </summary>
        /// <param name="serviceConfiguration">The new service configuration.</param>
        /// <returns>Configuration with updated service configuration.</returns>
        public Configuration CopyWithNewServiceConfiguration(ServiceConfiguration serviceConfiguration)
        {
            Configuration configuration = this.Clone();
            configuration.Service = serviceConfiguration;

            return configuration;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
