/*
 * Resolves each top-level folder name to its local path, display name and server path. The sync
 * folder ("PC") path comes from the configuration manager, and the other folders' paths come from
 * the application settings. For every folder except PC, the local path is dropped (returned as
 * null) when the file system reports it as a network path. The display name is the resolved path's
 * own name when there is one, otherwise a fixed name for the folder.
 */
namespace  Sync.Desktop.Core.Application
{
    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Desktop.Core.Common.IO;
    using Sync.Desktop.Core.Configuration;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Resources;

    public class TopLevelFolderResolver : ITopLevelFolderResolver
    {
        private readonly IConfigurationManager configurationManager;
        private readonly IApplicationSettingsManager settingsManager;
        private readonly IFileSystem fileSystem;

        /// <summary>
        /// Guard checks each dependency at construction, so the methods below can use these fields
        /// without null checks.
        /// </summary>
        public TopLevelFolderResolver(
            IConfigurationManager configurationManager,
            IApplicationSettingsManager settingsManager,
            IFileSystem fileSystem)
        {
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(settingsManager, "settingsManager");
            Guard.NotNull(fileSystem, "fileSystem");

            this.configurationManager = configurationManager;
            this.settingsManager = settingsManager;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Only non-PC folders go through the network-path check; the PC path is wrapped as it is.
        /// Callers must handle a null result for a folder whose configured path is on the network.
        /// </summary>
        public LocalPath GetTopLevelFolderLocalPath(TopLevelFoldersName topLevelFoldersName)
        {
            string localPath = this.GetUnvalidatedTopLevelFolderLocalPath(topLevelFoldersName);
            if (topLevelFoldersName != TopLevelFoldersName.PC)
            {
                return this.GetValidatedLocalPath(localPath);
            }

            return LocalPath.Create(localPath);
        }

        public string GetTopLevelFolderDisplayName(TopLevelFoldersName topLevelFoldersName)
        {
            LocalPath topLevelFolderPath = this.GetTopLevelFolderLocalPath(topLevelFoldersName);
            // A null path here, as for a Desktop folder redirected to a network share, falls back
            // to the fixed names in the switch below.
            if (topLevelFolderPath != null)
            {
                return topLevelFolderPath.Name;
            }

            switch (topLevelFoldersName)
            {
                case TopLevelFoldersName.PC:
                    // The sync folder's fallback name comes from resources; the other folders use
                    // fixed strings.
                    return CommonResources.SyncFolderName;
                case TopLevelFoldersName.Desktop:
                    return "Desktop";
                case TopLevelFoldersName.Documents:
                    return "Documents";
                case TopLevelFoldersName.Downloads:
                    return "Downloads";
                case TopLevelFoldersName.Pictures:
                    return "Pictures";
                case TopLevelFoldersName.Music:
                    return "Music";
                case TopLevelFoldersName.Videos:
                    return "Videos";
                default:
                    throw new System.InvalidOperationException(
                        string.Format("No special folder found for relative path {0}.", topLevelFoldersName));
            }
        }

        /// <summary>
        /// Combines the current configuration's user ID with the folder name, so a current
        /// configuration with a user must be loaded before this is called.
        /// </summary>
        public ServerPath GetToplevelFolderServerPath(TopLevelFoldersName topLevelFoldersName)
        {
            return ServerPath.CreateTopLevelFolderPath(
                this.configurationManager.CurrentConfiguration.User.UserID, topLevelFoldersName);
        }

        /// <summary>
        /// Returns the raw configured string with no network check. Settings are fetched again on
        /// each call, so the latest saved value is used. Any enum value not listed throws
        /// InvalidOperationException.
        /// </summary>
        public string GetUnvalidatedTopLevelFolderLocalPath(TopLevelFoldersName topLevelFoldersName)
        {
            switch (topLevelFoldersName)
            {
                case TopLevelFoldersName.PC:
                    return this.configurationManager.SyncFolderPath;
                case TopLevelFoldersName.Desktop:
                    return this.settingsManager.GetSettings().DesktopFolderPath;
                case TopLevelFoldersName.Documents:
                    return this.settingsManager.GetSettings().DocumentsFolderPath;
                case TopLevelFoldersName.Downloads:
                    return this.settingsManager.GetSettings().DownloadsFolderPath;
                case TopLevelFoldersName.Music:
                    return this.settingsManager.GetSettings().MusicFolderPath;
                case TopLevelFoldersName.Pictures:
                    return this.settingsManager.GetSettings().PicturesFolderPath;
                case TopLevelFoldersName.Videos:
                    return this.settingsManager.GetSettings().VideosFolderPath;
                default:
                    throw new System.InvalidOperationException(
                        string.Format("No special folder found for relative path {0}.", topLevelFoldersName));
            }
        }

        /// <summary>
        /// Signals a network path with null rather than an exception, which lets
        /// GetTopLevelFolderDisplayName fall back to a fixed name.
        /// </summary>
        private LocalPath GetValidatedLocalPath(string path)
        {
            if (this.fileSystem.IsNetworkPath(path))
            {
                return null;
            }

            return LocalPath.Create(path);
        }
    }
}
