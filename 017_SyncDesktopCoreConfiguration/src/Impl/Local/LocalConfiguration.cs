using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration.Impl.Local
{
    /// <summary>
    /// The configuration kept in the local configuration store: client, user and service configuration.
    /// </summary>
    public sealed class LocalConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalConfiguration"/> class.
        /// </summary>
        /// <param name="clientConfiguration">The client configuration.</param>
        /// <param name="userConfiguration">The user configuration.</param>
        /// <param name="serviceConfiguration">The service configuration (null when not known).</param>
        public LocalConfiguration(ClientConfiguration clientConfiguration, UserConfiguration userConfiguration, ServiceConfiguration serviceConfiguration)
        {
            Guard.NotNull(clientConfiguration, "clientConfiguration");

            ClientConfiguration = clientConfiguration;
            UserConfiguration = userConfiguration;
            ServiceConfiguration = serviceConfiguration;
        }

        /// <summary>
        /// Gets the client configuration.
        /// </summary>
        public ClientConfiguration ClientConfiguration { get; private set; }

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        public UserConfiguration UserConfiguration { get; private set; }

        /// <summary>
        /// Gets the service configuration.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; private set; }
    }
}
