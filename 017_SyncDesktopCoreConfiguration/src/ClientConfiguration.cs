using System;
using Sync.Common.Contracts;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Configuration of the client on this machine: its id, data and sync folders and settings.
    /// </summary>
    public sealed class ClientConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConfiguration"/> class.
        /// </summary>
        /// <param name="isFirstRun">if set to <c>true</c>, the client runs for the first time.</param>
        /// <param name="dataFolderPath">The data folder path.</param>
        /// <param name="syncFolderPath">The sync folder path.</param>
        /// <param name="remapSyncFolderPath">The path the sync folder is being moved to.</param>
        /// <param name="remapMoveState">The state of the sync folder move.</param>
        /// <param name="clientID">The client identifier.</param>
        /// <param name="areNotificationsEnabled">if set to <c>true</c> notifications are enabled.</param>
        /// <param name="areProductTipsEnabled">if set to <c>true</c> product tips are enabled.</param>
        /// <param name="speedLimits">The speed limits.</param>
        public ClientConfiguration(bool isFirstRun, string dataFolderPath, string syncFolderPath, string remapSyncFolderPath, int remapMoveState, Guid clientID, bool areNotificationsEnabled, bool areProductTipsEnabled, SpeedLimits speedLimits)
        {
            Guard.NotNull(dataFolderPath, "dataFolderPath");
            Guard.NotNull(speedLimits, "speedLimits");

            IsFirstRun = isFirstRun;
            DataFolderPath = dataFolderPath;
            SyncFolderPath = syncFolderPath;
            RemapSyncFolderPath = remapSyncFolderPath;
            RemapMoveState = remapMoveState;
            ClientID = clientID;
            AreNotificationsEnabled = areNotificationsEnabled;
            AreProductTipsEnabled = areProductTipsEnabled;
            SpeedLimits = speedLimits;
        }

        /// <summary>
        /// Gets a value indicating whether the client runs for the first time.
        /// </summary>
        public bool IsFirstRun { get; private set; }

        /// <summary>
        /// Gets the data folder path.
        /// </summary>
        public string DataFolderPath { get; private set; }

        /// <summary>
        /// Gets the sync folder path.
        /// </summary>
        public string SyncFolderPath { get; private set; }

        /// <summary>
        /// Gets the path the sync folder is being moved to.
        /// </summary>
        public string RemapSyncFolderPath { get; private set; }

        /// <summary>
        /// Gets the state of the sync folder move.
        /// </summary>
        public int RemapMoveState { get; private set; }

        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        public Guid ClientID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether notifications are enabled.
        /// </summary>
        public bool AreNotificationsEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether product tips are enabled.
        /// </summary>
        public bool AreProductTipsEnabled { get; private set; }

        /// <summary>
        /// Gets the speed limits.
        /// </summary>
        public SpeedLimits SpeedLimits { get; private set; }

        /// <summary>
        /// Creates the configuration of a client that runs for the first time, with a new client identifier.
        /// </summary>
        /// <param name="dataFolderPath">The data folder path.</param>
        /// <param name="syncFolderPath">The sync folder path.</param>
        /// <param name="areNotificationsEnabled">if set to <c>true</c> notifications are enabled.</param>
        /// <param name="areProductTipsEnabled">if set to <c>true</c> product tips are enabled.</param>
        /// <returns>The default client configuration.</returns>
        public static ClientConfiguration CreateDefaultConfiguration(string dataFolderPath, string syncFolderPath, bool areNotificationsEnabled, bool areProductTipsEnabled)
        {
            return new ClientConfiguration(true, dataFolderPath, syncFolderPath, null, 0, Guid.NewGuid(), areNotificationsEnabled, areProductTipsEnabled, SpeedLimits.Default);
        }

        /// <summary>
        /// Copies the configuration with a new sync folder path.
        /// </summary>
        /// <param name="syncFolderPath">The sync folder path.</param>
        /// <returns>The copy.</returns>
        public ClientConfiguration CopyWithSyncFolderPath(string syncFolderPath)
        {
            return new ClientConfiguration(IsFirstRun, DataFolderPath, syncFolderPath, RemapSyncFolderPath, RemapMoveState, ClientID, AreNotificationsEnabled, AreProductTipsEnabled, SpeedLimits);
        }

        /// <summary>
        /// Copies the configuration with a new first run flag.
        /// </summary>
        /// <param name="isFirstRun">if set to <c>true</c>, the client runs for the first time.</param>
        /// <returns>The copy.</returns>
        public ClientConfiguration CopyWithFirstRun(bool isFirstRun)
        {
            return new ClientConfiguration(isFirstRun, DataFolderPath, SyncFolderPath, RemapSyncFolderPath, RemapMoveState, ClientID, AreNotificationsEnabled, AreProductTipsEnabled, SpeedLimits);
        }

        /// <summary>
        /// Copies the configuration with notifications enabled or disabled.
        /// </summary>
        /// <param name="areNotificationsEnabled">if set to <c>true</c> notifications are enabled.</param>
        /// <returns>The copy.</returns>
        public ClientConfiguration CopyWithNotificationsEnabled(bool areNotificationsEnabled)
        {
            return new ClientConfiguration(IsFirstRun, DataFolderPath, SyncFolderPath, RemapSyncFolderPath, RemapMoveState, ClientID, areNotificationsEnabled, AreProductTipsEnabled, SpeedLimits);
        }

        /// <summary>
        /// Copies the configuration with product tips enabled or disabled.
        /// </summary>
        /// <param name="areProductTipsEnabled">if set to <c>true</c> product tips are enabled.</param>
        /// <returns>The copy.</returns>
        public ClientConfiguration CopyWithProductTipsEnabled(bool areProductTipsEnabled)
        {
            return new ClientConfiguration(IsFirstRun, DataFolderPath, SyncFolderPath, RemapSyncFolderPath, RemapMoveState, ClientID, AreNotificationsEnabled, areProductTipsEnabled, SpeedLimits);
        }

        /// <summary>
        /// Copies the configuration with new speed limits.
        /// </summary>
        /// <param name="speedLimits">The speed limits.</param>
        /// <returns>The copy.</returns>
        public ClientConfiguration CopyWithNewSpeedLimits(SpeedLimits speedLimits)
        {
            return new ClientConfiguration(IsFirstRun, DataFolderPath, SyncFolderPath, RemapSyncFolderPath, RemapMoveState, ClientID, AreNotificationsEnabled, AreProductTipsEnabled, speedLimits);
        }
    }
}
