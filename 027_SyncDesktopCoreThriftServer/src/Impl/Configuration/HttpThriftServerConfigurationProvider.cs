/*
 * Builds the configuration for the HTTP Thrift server from application settings fetched once when
 * the provider is constructed. Each GetConfiguration call creates a new configuration object from
 * those same settings.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl.Configuration {
    #region using

    using System.IO;
    using Application;
    using Common;
    using Sync.Common.Contracts;

    #endregion

    public class HttpThriftServerConfigurationProvider : IHttpThriftServerConfigurationProvider {
        /// <summary>
        /// Set only in the constructor; GetConfiguration reads from it without calling the settings
        /// manager again.
        /// </summary>
        readonly ApplicationSettings applicationSettings;

        #region Construction

        public HttpThriftServerConfigurationProvider(IApplicationSettingsManager applicationSettingsManager) {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            applicationSettings = applicationSettingsManager.GetSettings();
        }

        #endregion

        #region IHttpThriftServerConfigurationProvider Members

        /// <summary>
        /// Returns configuration for the server that runs in ElreTo core and responds to HttpEndPoint's requests.
        /// </summary>
        public HttpThriftServerConfiguration GetConfiguration() {
            // A null HttpServerPort becomes 0 via GetValueOrDefault, and the info file path joins
            // the application folder with the HTTP server info file name.
            var configuration = new HttpThriftServerConfiguration(
                applicationSettings.HttpServerPort.GetValueOrDefault(),
                applicationSettings.HttpServerTimeout,
                Path.Combine(applicationSettings.ApplicationFolderPath, ThriftServerInfoFileNames.HttpServerInfoFileName),
                applicationSettings.EnableTestingService);
            return configuration;
        }

        #endregion
    }
}
