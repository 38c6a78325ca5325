using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Configuration.Impl
{
    /// <summary>
    /// Default configuration values for the desktop client.
    /// </summary>
    public sealed class DefaultConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultConfiguration"/> class.
        /// </summary>
        /// <param name="dataFolderPath">The default data folder path.</param>
        /// <param name="syncFolderPath">The default sync folder path.</param>
        /// <param name="areNotificationsEnabled">if set to <c>true</c>, default value for <see cref="AreNotificationsEnabled"/> will be 'Notifications enabled'.</param>
        /// <param name="areProductTipsEnabled">if set to <c>true</c>, default value for <see cref="AreProductTipsEnabled"/> will be 'Product tips enabled'.</param>
        public DefaultConfiguration(string dataFolderPath, string syncFolderPath, bool areNotificationsEnabled, bool areProductTipsEnabled)
        {
            Guard.NotNull(dataFolderPath, "dataFolderPath");

            DataFolderPath = dataFolderPath;
            SyncFolderPath = syncFolderPath;
            AreNotificationsEnabled = areNotificationsEnabled;
            AreProductTipsEnabled = areProductTipsEnabled;
        }

        /// <summary>
        /// Gets the default data folder path.
        /// </summary>
        public string DataFolderPath { get; private set; }

        /// <summary>
        /// Gets the default sync folder path.
        /// </summary>
        public string SyncFolderPath { get; private set; }

        /// <summary>
        /// Gets a value indicating if the notifications should be shown in the application.
        /// </summary>
        public bool AreNotificationsEnabled { get; private set; }

        /// <summary>
        ///  Gets a value indicating whether product tips are enabled.
        /// </summary>
        public bool AreProductTipsEnabled { get; private set; }
    }
}
