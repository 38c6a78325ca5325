/*
 * Builds the configuration for the TCP Thrift server from application settings fetched once when
 * the provider is constructed, creating a new configuration object on each call.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl.Configuration {
    #region using

    using System.IO;
    using Application;
    using Common;
    using Sync.Common.Contracts;

    #endregion

    public class TcpThriftServerConfigurationProvider : ITcpThriftServerConfigurationProvider {
        /// <summary>
        /// Set only in the constructor; GetConfiguration reads from it without calling the settings
        /// manager again.
        /// </summary>
        readonly ApplicationSettings applicationSettings;

        #region Construction

        public TcpThriftServerConfigurationProvider(IApplicationSettingsManager applicationSettingsManager) {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            applicationSettings = applicationSettingsManager.GetSettings();
        }

        #endregion

        #region ITcpThriftServerConfigurationProvider Members

        /// <summary>
        /// Returns configuration for the server that runs in ElreTo core and responds to TcpEndPoint's requests.
        /// </summary>
        public TcpThriftServerConfiguration GetConfiguration() {
            // A null TcpServerPort becomes 0 via GetValueOrDefault, and the info file path joins
            // the application folder with the RPC server info file name rather than the HTTP one.
            var configuration = new TcpThriftServerConfiguration(
                applicationSettings.TcpServerPort.GetValueOrDefault(),
                applicationSettings.TcpServerTimeout,
                Path.Combine(applicationSettings.ApplicationFolderPath, ThriftServerInfoFileNames.RpcServerInfoFileName),
                applicationSettings.EnableTestingService);
            return configuration;
        }

        #endregion
    }
}
