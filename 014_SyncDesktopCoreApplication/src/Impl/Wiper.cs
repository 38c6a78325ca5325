/*
 * Carries out a wipe request. Under a lock, it clears the contents of the backed-up top-level
 * folders that the policy syncs. It then deletes the sync folder and the data folder, deletes the
 * client's update-data JSON file, and finally logs the user out locally. Deletions retry up to
 * MaxDeleteAttempts times with a fixed interval between attempts. Each folder path is checked
 * against being a filesystem root before anything in it is deleted.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class Wiper : IWiper
    {
        /// <summary>
        /// Each file or folder deletion is tried at most three times, one second apart.
        /// </summary>
        private const int MaxDeleteAttempts = 3;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan DeleteAttemptInterval = TimeSpan.FromSeconds(1);

        private readonly ITopLevelFolderResolver topLevelFolderResolver;
        private readonly IFileSystem fileSystem;
        private readonly ILogoutService logoutService;

        /// <summary>
        /// Serializes wipe requests on this instance so that two wipes never delete and log out at
        /// the same time.
        /// </summary>
        private readonly object syncRoot = new object();

        public Wiper(ITopLevelFolderResolver topLevelFolderResolver, IFileSystem fileSystem, ILogoutService logoutService)
        {
            Guard.NotNull(topLevelFolderResolver, "topLevelFolderResolver");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(logoutService, "logoutService");

            this.topLevelFolderResolver = topLevelFolderResolver;
            this.fileSystem = fileSystem;
            this.logoutService = logoutService;
        }

        public void WipeData(string syncFolderPath, string dataFolderPath, string clientUpdateDataStoragePath, string clientID, Policy effectivePolicy, UserConfiguration userConfiguration)
        {
            Guard.NotNullOrEmpty(syncFolderPath, "syncFolderPath");
            Guard.NotNullOrEmpty(dataFolderPath, "dataFolderPath");
            Guard.NotNullOrEmpty(clientUpdateDataStoragePath, "clientUpdateDataStoragePath");
            Guard.NotNullOrEmpty(clientID, "clientID");
            Guard.NotNull(effectivePolicy, "effectivePolicy");
            Guard.NotNull(userConfiguration, "userConfiguration");

            lock (this.syncRoot)
            {
                Logger.Info("Handling wipe request.");

                // The rule set decides which of the listed top-level folders are cleared.
                var effectiveFoldersPolicyRuleSet = effectivePolicy.GetFolderRuleSetCopy();

                // Only folders that the policy marks as synced have their contents deleted; the
                // folders themselves are kept.
                DeleteBackupedFoldersContentCleared(effectiveFoldersPolicyRuleSet, new[]
                    {
                        TopLevelFoldersName.MyDocuments, TopLevelFoldersName.MyDesktop, TopLevelFoldersName.Attics, TopLevelFoldersName.MyGallery, TopLevelFoldersName.MyMusic, TopLevelFoldersName.MyVideos
                    });

                // A root path throws InvalidOperationException here. That exception is not caught,
                // so it ends WipeData before the later deletions and the logout.
                EnsureNotRootFolderDeletedInSeveralAttempts(syncFolderPath);

                EnsureNotRootFolderDeletedInSeveralAttempts(dataFolderPath);

                // The update-data file is named after the client ID; for example, clientID "abc"
                // gives <clientUpdateDataStoragePath>/abc.json.
                fileSystem.TryDeleteFileWithSeveralAttempts(System.IO.Path.Combine(clientUpdateDataStoragePath, clientID + ".json"), MaxDeleteAttempts, DeleteAttemptInterval);

                // Local logout runs last, after the data folder it is given has been deleted.
                logoutService.LogoutUserLocally(userConfiguration, dataFolderPath);
            }
        }

        private void DeleteBackupedFoldersContentCleared(Sync.Common.Entities.Policies.Rules.FolderPolicyRuleSet effectiveFoldersPolicyRuleSet, TopLevelFoldersName[] folders)
        {
            foreach (var folder in folders)
            {
                if (effectiveFoldersPolicyRuleSet.IsFolderSynced(folder.GetStringValue()))
                {
                    DeleteFolderContent(topLevelFolderResolver.GetTopLevelFolderLocalPath(folder));
                }
            }
        }

        /// <summary>
        /// Failures are caught per folder, including a root path, and are logged. This lets the
        /// loop in DeleteBackupedFoldersContentCleared go on to the next folder.
        /// </summary>
        private void DeleteFolderContent(string path)
        {
            try
            {
                Logger.Info("Processing folder {0}", path);
                FileUtils.EnsureNonRootPath(path);
                // Files and subfolders are deleted by separate retrying calls. An entry that is
                // neither a FileInfo nor a FolderInfo is left in place.
                fileSystem.GetFolderEntires(path).ForEach(item =>
                    {
                        if (item is FileInfo)
                        {
                            fileSystem.TryDeleteFileWithSeveralAttempts(item.Path, MaxDeleteAttempts, DeleteAttemptInterval);
                        }
                        if (item is FolderInfo)
                        {
                            fileSystem.TryDeleteFolderWithSeveralAttempts(item.Path, MaxDeleteAttempts, DeleteAttemptInterval);
                        }
                    });
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to delete folder content");
            }
        }

        /// <summary>
        /// The root check runs before the deletion, and its exception propagates to the caller.
        /// </summary>
        private void EnsureNotRootFolderDeletedInSeveralAttempts(string path)
        {
            FileUtils.EnsureNonRootPath(path);
            fileSystem.TryDeleteFolderWithSeveralAttempts(path, MaxDeleteAttempts, DeleteAttemptInterval);
        }
    }
}
