/*
 * Prepares the local sync folder on the Mac. It creates the folder if missing, adds it to the
 * Finder sidebar favorites through FinderSideBarHelper, and can copy a PDF guide from the
 * application's resources into it. The sidebar and guide steps log their errors instead of
 * throwing. That leaves only the argument check and folder creation able to fail
 * PrepareSyncFolder.
 */
using System;
using System.Linq;
using System.IO;
using Foundation;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Resources;
using Path = System.IO.Path;

namespace Sync.Desktop.Mac.Impl
{
    public class MacSyncFolderManager : ISyncFolderManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystem fileSystem;

        public MacSyncFolderManager(IFileSystem fileSystem)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            this.fileSystem = fileSystem;

        }

        /// <summary>
        /// An existing folder is kept as is; the sidebar link is registered in both cases.
        /// </summary>
        public void PrepareSyncFolder(string path, bool shouldCopyUserGuide)
        {
            Guard.NotNullOrEmpty(path, "path");

            if (fileSystem.FolderExists(path))
            {
                Logger.Info("Syncfolder already exist");
            }
            else
            {
                Logger.Info("Creating SyncFolder");
                fileSystem.CreateFolder(path);
            }

            RegisterLinkInFileManager(path);

            if (shouldCopyUserGuide)
            {
               TryCopyUserGuide(path);
            }
        }
        /// <summary>
        /// Removal passes only the last segment of the path, while RegisterLinkInFileManager passes
        /// the full path as a directory URL.
        /// </summary>
        public void UnregisterLinkInFileManager(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            try
            {
                FinderSideBarHelper.RemovePathFromFavorites(LocalPath.Create(path).Last());
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to remove link ");
            }
        }

        public void RegisterLinkInFileManager(string path)
        {
            Guard.NotNullOrEmpty(path, "path");

            try
            {
                // The true argument marks the URL as a directory.
                FinderSideBarHelper.AddPathToFavorites(new NSUrl(path, true));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to add link");
            }
        }

        private void TryCopyUserGuide(string path)
        {
          
            try
            {
                string fileName = String.Format("{0} Get Started Guide for Mac.pdf", CommonResources.ApplicationDisplayName);
                // The guide is looked up in a Resources folder beside the folder holding this
                // assembly and copied under a name built from the application display name,
                // overwriting an existing copy.
                string sourceFilePath = Path.Combine(GetApplicationBinFolder(), "../Resources/QuickStart Guide.pdf");
                if (fileSystem.FileExists(sourceFilePath))
                {
                    fileSystem.CopyFile(sourceFilePath, Path.Combine(path, fileName), true);
                }
                else
                {
                    Logger.Warn("User guide not found at: '{0}'", sourceFilePath);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Failed to copy user guide");
            }
        }

        private string GetApplicationBinFolder()
        {
            // Directory of the file this assembly was loaded from.
            return Path.GetDirectoryName(this.GetType().Assembly.Location);
        }
    }
}
