/*
 * Unlinks the account through the base Unlinker, then deletes the local data left behind. The
 * synced top-level folders and every known file item with a local path are captured before the unlink and used
 * afterwards. Known files are deleted one by one. Each synced top-level folder is then emptied of
 * subfolders, ignored files and empty folders, depth first. Finally the sync folder and its file
 * manager link are removed, and single delete failures are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Application.Impl
{
	public class UnlinkerWithLocalDataRemoval : Unlinker, IUnlinkerWithLocalDataRemoval
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly ISyncFolderManager syncFolderManager;
		private readonly IFileSystemEntryFilter fileSystemEntryFilter;
		private readonly ITopLevelFoldersWrappersProvider topLevelFoldersWrapperProvider;

		/// <summary>Initializes a new instance of the <see cref="UnlinkerWithLocalDataRemoval"/> class.</summary>
		/// <param name="fileSystem">The file system.</param>
		/// <param name="configurationManager">The configuration manager.</param>
		/// <param name="syncFolderManager">The sync folder manager.</param>
		/// <param name="itemManager">The item manager.</param>
		/// <param name="fileSystemEntryFilter">The file system entry filter.</param>
		/// <param name="topLevelFoldersWrapperProvider">The top level folders wrapper provider.</param>
		/// <param name="applicationSettingsManager">Application settings manager</param>
		/// <param name="logoutService">logout service</param>
		public UnlinkerWithLocalDataRemoval(IFileSystem fileSystem, IConfigurationManager configurationManager,
			ISyncFolderManager syncFolderManager, IItemManager itemManager,
			IFileSystemEntryFilter fileSystemEntryFilter,
			ITopLevelFoldersWrappersProvider topLevelFoldersWrapperProvider,
			IApplicationSettingsManager applicationSettingsManager, ILogoutService logoutService)
			: base(fileSystem, configurationManager, itemManager, applicationSettingsManager, logoutService)
		{
			Guard.NotNull(syncFolderManager, "syncFolderManager");
			Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
			Guard.NotNull(topLevelFoldersWrapperProvider, "topLevelFoldersWrapperProvider");

			this.syncFolderManager = syncFolderManager;
			this.fileSystemEntryFilter = fileSystemEntryFilter;
			this.topLevelFoldersWrapperProvider = topLevelFoldersWrapperProvider;
		}

		/// <summary>unlink & remove local data</summary>
		public void UnlinkAndRemoveLocalData()
		{
			// Only folders that policy marks as synced and that are mapped locally are cleared; the others are left untouched.
			var syncedFolders =
				topLevelFoldersWrapperProvider.GetSyncableTopLevelFolderWrappers(PolicyType.None)
					.Where(folder => folder.IsFolderSyncedByPolicy && folder.Folder?.PathMapping.LocalPath != null)
					.ToList();

			// Both lists are gathered before UnlinkAndKeepLocalData runs, so removal works from
			// the state the client had while still linked.
			ItemDto[] itemsToRemove = GetItemsToRemove();

			UnlinkAndKeepLocalData();

			RemoveLocalData(syncedFolders, itemsToRemove);
		}

		private void RemoveLocalData(List<TopLevelFolderWrapper> mappedTopLevelFolders, ItemDto[] filesToRemove)
		{
			Logger.Info("Removing local user data");

			// Runs before any deletion, so whatever this check does with the configured sync
			// folder path happens before a file is touched.
			FileUtils.EnsureNonRootPath(ClientConfiguration.SyncFolderPath);

			foreach (var file in filesToRemove)
			{
				TryRemoveFile(file);
			}

			foreach (var topFolder in mappedTopLevelFolders)
			{
				Logger.Info("Clearing {0} folder", topFolder.TopLevelFolderName);

				try
				{
					FileSystem.GetSubFolders(topFolder.Folder.PathMapping.LocalPath)
						.ForEach(folder => ClearAndRemoveFolder(folder.Path));

					// At the top level only ignored files are deleted and desktop.ini is kept; other
					// files here go only if they were in the known item list.
					FileSystem.GetFolderEntires(topFolder.Folder.PathMapping.LocalPath)
						.OfType<Common.IO.FileInfo>().Where(f =>
							fileSystemEntryFilter.ShouldIgnoreFile(LocalPath.Create(f.Path)) &&
							!string.Equals(LocalPath.Create(f.Path).Last(), "desktop.ini",
								StringComparison.InvariantCultureIgnoreCase))
						.ForEach(y => TryRemoveFile(y.Path));
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Could not clear folder during unlink");
				}
			}

			Logger.Info("Removing SyncFolder");
			try
			{
				// Single throws when there is no SyncFolder entry or more than one; that case and
				// any delete failure are logged at Info and the method still goes on to unregister
				// the link.
				var syncFolder = mappedTopLevelFolders.Single(x => x.TopLevelFolderName == TopLevelFoldersName.SyncFolder)
					.Folder;
				// The desktop.ini skipped in the loop above is deleted here, just before the
				// folder itself.
				TryRemoveFile(syncFolder.PathMapping.LocalPath.Append("desktop.ini"));
				FileSystem.DeleteFolder(syncFolder.PathMapping.LocalPath, DeleteFolderOption.None);
			}
			catch (Exception ex)
			{
				Logger.Info(ex, "Could not remove sync folder");
			}

			Logger.Info("Removing link to sync folder from favorites");
			this.syncFolderManager.UnregisterLinkInFileManager(ClientConfiguration.SyncFolderPath);
		}

		private void ClearAndRemoveFolder(string folderPath)
		{
			Logger.Info("Clearing folder {0}", folderPath);

			// Subfolders are listed before anything is deleted, so the recursion walks the tree as
			// it was on entry.
			var subFolders = FileSystem.GetSubFolders(folderPath).ToArray();

			Logger.Info("Removing ignored files...");

			FileSystem.GetFolderEntires(folderPath)
				.OfType<Common.IO.FileInfo>().Where(f => fileSystemEntryFilter.ShouldIgnoreFile(LocalPath.Create(f.Path)))
				.ForEach(y => TryRemoveFile(y.Path));

			foreach (var subFolder in subFolders)
			{
				ClearAndRemoveFolder(subFolder.Path);
			}

			// Checked after the recursion so children are handled first; for example a folder
			// holding only an ignored file and an empty subfolder loses both and is then removed,
			// while a folder holding any other file stays.
			if (FileSystem.IsFolderEmpty(folderPath))
			{
				Logger.Info("Removing empty folder {0}", folderPath);
				try
				{
					FileSystem.DeleteFolder(folderPath, DeleteFolderOption.RemoveIfEmpty);
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Could not remove folder during unlink");
				}
			}
		}

		private void TryRemoveFile(ItemDto file)
		{
			TryRemoveFile(file.PathMapping.LocalPath);
		}

		private void TryRemoveFile(string path)
		{
			Logger.Info("Trying to remove file {0}", path);

			// Failures are logged as warnings and swallowed, so one file that cannot be deleted
			// does not stop the rest of the cleanup.
			try
			{
				FileSystem.DeleteFile(path, false);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Could not remove file during unlink");
			}
		}

		private ItemDto[] GetItemsToRemove()
		{
			IItemQueryWithOptions<IFile> itemsToRemoveQuery =
				ItemQueries.Create<IFile>().Where(x => x.PathMapping.LocalPath != null).BuildWithDefaultOptions();
			return ItemManager.FindItems(itemsToRemoveQuery);
		}
	}
}
