/*
 * Builds the configuration for the named pipe Thrift server from application settings fetched once
 * when the provider is constructed, creating a new configuration object on each call.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl.Configuration {
    using Application;
    using Common;
    using Sync.Common.Contracts;

    public class NamedPipeThriftServerConfigurationProvider : INamedPipeThriftServerConfigurationProvider {
        /// <summary>
        /// Set only in the constructor; GetConfiguration reads from it without calling the settings
        /// manager again.
        /// </summary>
        readonly ApplicationSettings applicationSettings;

        #region Construction

        public NamedPipeThriftServerConfigurationProvider(IApplicationSettingsManager applicationSettingsManager) {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            applicationSettings = applicationSettingsManager.GetSettings();
        }

        #endregion

        #region INamedPipeThriftServerConfigurationProvider Members

        /// <summary>
        /// Returns configuration for the server that runs in ElreTo core and responds to ElreToClientEndPoint's requests.
        /// </summary>
        public NamedPipeThriftServerConfiguration GetConfiguration() {
            // Unlike the HTTP and TCP providers, no port or info file path is set; the kernel
            // object namespace and instance ID are passed through unchanged with the timeout and
            // testing flag.
            var configuration = new NamedPipeThriftServerConfiguration(
                applicationSettings.KernelObjectNamespace,
                applicationSettings.InstanceID,
                applicationSettings.NamedPipeServerTimeout,
                applicationSettings.EnableTestingService);
            return configuration;
        }

        #endregion
    }
}
