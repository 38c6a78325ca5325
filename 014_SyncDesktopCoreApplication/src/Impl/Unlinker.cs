/*
 * Detaches this client from its account while leaving the user's synced files on disk. It first
 * reads the mappings and user, then has the subscribers of ApplicationStopRequested stop the
 * application, waiting at most 45 seconds. After that it deletes each mapping's app data folder,
 * the local databases, the client's update-info file and the configuration database, logs the user
 * out locally and finally removes the client data folder. Each database file deletion is verified
 * and aborts the unlink with an exception on failure, while folders go through TryDeleteFolder
 * without a check afterwards.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using System.IO;

namespace Sync.Desktop.Core.Application.Impl
{
    public class Unlinker : IUnlinker
    {
        private const string ItemsDbName = "Items.db";
        private const string ConfigurationDbName = "Configuration.db";
        private const string OrganizationDbName = "Organization.db";
        private const string SpoolFilesDbName = "SpoolFiles.db";
        /// <summary>
        /// Upper bound for the stop request. If the handlers have not returned by then, the unlink
        /// throws before anything is deleted.
        /// </summary>
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(45);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IFileSystem fileSystem;
        private readonly IConfigurationManager configurationManager;
        private readonly IItemManager itemManager;
        private readonly IApplicationSettingsManager applicationSettingsManager;
        private readonly ILogoutService logoutService;

        public Unlinker(IFileSystem fileSystem, IConfigurationManager configurationManager, IItemManager itemManager, IApplicationSettingsManager applicationSettingsManager, ILogoutService logoutService)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            Guard.NotNull(logoutService, "logoutService");

            this.applicationSettingsManager = applicationSettingsManager;
            this.logoutService = logoutService;
            this.itemManager = itemManager;
            this.fileSystem = fileSystem;
            this.configurationManager = configurationManager;
            this.logoutService = logoutService;
        }

        /// <summary>
        /// Must have at least one subscriber before UnlinkAndKeepLocalData runs, otherwise the
        /// unlink throws. The handlers are raised on another thread.
        /// </summary>
        public event EventHandler ApplicationStopRequested;

        /// <summary>
        /// Read from the configuration manager on every access rather than cached.
        /// </summary>
        protected ClientConfiguration ClientConfiguration
        {
            get { return configurationManager.CurrentConfiguration.Client; }
        }

        protected IFileSystem FileSystem
        {
            get { return fileSystem; }
        }

        protected IItemManager ItemManager
        {
            get { return itemManager; }
        }

        public void UnlinkAndKeepLocalData()
        {
            // Checked first, before anything is stopped or deleted, because this folder is deleted
            // as the last step.
            FileUtils.EnsureNonRootPath(ClientConfiguration.DataFolderPath);

            Logger.Info("Getting mappings before unlink");
            // Mappings and user are captured before the stop and before Items.db and
            // Configuration.db are deleted, since the later steps still need them.
            var mappings = itemManager.GetMappings();

            Logger.Info("Getting user to perform logout");
            var user = configurationManager.CurrentConfiguration.User;

            Logger.Info("Stopping application before unlink");
            if (ApplicationStopRequested == null)
            {
                throw new InvalidOperationException("No application stopper event subscribers");
            }

            // Wait returns false when the timeout elapses. The unlink then aborts with no data
            // touched, while the stop keeps running in the background.
            if (!Task.Factory.StartOnAnotherThread(() => this.RaiseEvent(ApplicationStopRequested)).Wait(StopTimeout))
            {
                throw new InvalidOperationException(string.Format("Failed to stop application services within {0} seconds", StopTimeout.TotalSeconds));
            }

            foreach (var mapping in mappings)
            {
                Logger.Info("Deleting application data in {0}", mapping.LocalPath);
                // Only the app's data subfolder inside each mapped folder is removed, and the
                // user's files stay.
                FileSystem.TryDeleteFolder(mapping.LocalPath.Append(SpecialFileNames.UserDataInMappedFolder));
            }

            // Captured before Configuration.db is deleted. It names the update-info file
            // {clientId}.json deleted below.
            var clientId = configurationManager.CurrentConfiguration.Client.ClientID;

            Logger.Info("Trying to delete {0} file...", ItemsDbName);
            // The items, spool-file and organization databases live in the AppData user data
            // folder. The configuration database lives in the client data folder.
            EnsureFileDeleted(Path.Combine(configurationManager.AppDataUserDataFolderPath, ItemsDbName));
            
            Logger.Info("Trying to delete {0} file...", SpoolFilesDbName);
            EnsureFileDeleted(Path.Combine(configurationManager.AppDataUserDataFolderPath, SpoolFilesDbName));
            
            Logger.Info("Trying to delete {0} file...", OrganizationDbName);
            EnsureFileDeleted(Path.Combine(configurationManager.AppDataUserDataFolderPath, OrganizationDbName));
            
            Logger.Info("Deleting client update data for client id {0}", clientId);
            EnsureFileDeleted(Path.Combine(applicationSettingsManager.GetSettings().ClientUpdateInfosStoragePath, string.Format("{0}.json", clientId)));

            Logger.Info("Trying to delete {0} file...", ConfigurationDbName);
            EnsureFileDeleted(Path.Combine(ClientConfiguration.DataFolderPath, ConfigurationDbName));

            Logger.Info("Performing logout for user...");
            // Logout gets the user captured before the stop, along with the data folder path,
            // which is deleted right after.
            logoutService.LogoutUserLocally(user, ClientConfiguration.DataFolderPath);

            Logger.Info("Deleting application data from AppData folder");
            fileSystem.TryDeleteFolder(ClientConfiguration.DataFolderPath);

            Logger.Info("Unlink complete");
        }

        /// <summary>
        /// Logs the path and rethrows, so the unlink stops at the first file that cannot be removed
        /// and skips every later step.
        /// </summary>
        private void EnsureFileDeleted(string filePath)
        {
            try
            {
                fileSystem.DeleteFile(filePath, false);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex, "Could not delete file {0}", filePath);
                throw;
            }

            // A DeleteFile call that returns normally is not taken as proof. The file must also be
            // gone afterwards.
            if (fileSystem.FileExists(filePath))
                throw new InvalidOperationException(string.Format("File {0} was not deleted.", filePath));
        }
    }
}
