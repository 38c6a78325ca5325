namespace Sync.Desktop.Core.Storage.Impl
{
	using System;
	using System.Linq;
	using Sync.Desktop.Core.Application.Entities;
	using Sync.Desktop.Core.Configuration;
	using Sync.Desktop.Core.Items.UnsupportedNames;
	using Sync.Common.Contracts;
	using Sync.Common.Entities;
	using Sync.Common.Entities.Events;
	using Sync.Common.Entities.Events.FileSpace;
	using Sync.Common.Entities.FileSystem;
	using Sync.Server.WebServices.StorageService.Client;
	using Sync.Server.WebServices.StorageService.Client.Common;
	using Sync.Server.WebServices.StorageService.Client.StorageService;

	/// <summary>
	/// This class supports operations with files.
	/// </summary>
	public class FileManager : StorageBase, IFileManager
	{
		/// <summary>
		/// The supported paths manager.
		/// </summary>
		private readonly ISupportedPathsManager supportedPathsManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileManager" /> class.
		/// </summary>
		/// <param name="configurationManager">
		/// The configuration manager.
		/// </param>
		/// <param name="storageServiceClient">
		/// The storage service client.
		/// </param>
		/// <param name="supportedPathsManager">The supported paths manager.</param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="configurationManager"/> is null or
		/// <paramref name="storageServiceClient"/> is null or
		/// <paramref name="supportedPathsManager"/> is null.
		/// </exception>
		public FileManager(
			IConfigurationManager configurationManager,
			IStorageServiceClient storageServiceClient,
			ISupportedPathsManager supportedPathsManager)
			: base(configurationManager, storageServiceClient)
		{
			Guard.NotNull(supportedPathsManager, "supportedPathsManager");
			this.supportedPathsManager = supportedPathsManager;
		}

		/// <summary>
		/// Checks whether the file system item exists on the server.
		/// </summary>
		/// <param name="path">Path to the file system item.</param>
		public bool FolderExists(ServerPath path)
		{
			Guard.NotNull(path, "path");

			return this.StorageServiceClient.FolderExists(path).Data;
		}

		/// <summary>
		/// Creates folder
		/// </summary>
		/// <param name="path">Path to folder.</param>
		/// <param name="fileSpacePath">The file space path.</param>
		public long CreateFolder(ServerPath path, ServerPath fileSpacePath)
		{
			Guard.NotNull(path, "path");
			Guard.NotNull(fileSpacePath, "fileSpacePath");

			ServerResponse response = this.StorageServiceClient.CreateFolder(path);
			var storageEvent = new FolderEvent(path, response.Revision.Value, ServerEventAction.Created);

			this.RaiseInternalStorageEvent(storageEvent, fileSpacePath);

			return response.Revision.Value;
		}

		/// <summary>
		/// Get available file/directory name from server
		/// </summary>
		/// <param name="initialPath">The initial path.</param>
		/// <param name="itemType">Type of the item.</param>
		/// <returns>Returns available name.</returns>
		public string GetAvailableName(ServerPath initialPath, FileSystemEntryType itemType)
		{
			Guard.NotNull(initialPath, "initialPath");

			if (!this.supportedPathsManager.IsPathSupported(initialPath))
			{
				throw new ArgumentException(string.Format("Path {0} is not supported be server", initialPath));
			}

			var type = itemType == FileSystemEntryType.File
			           	? ServerFileSystemEntryType.File
			           	: ServerFileSystemEntryType.Folder;

			return this.StorageServiceClient.GetAvailableName(initialPath, type).Data;
		}

		/// <summary>
		/// Locks file on server
		/// </summary>
		/// <param name="path">Path to file.</param>
		/// <param name="fileSpacePath">The file space path.</param>
		public void LockFile(ServerPath path, ServerPath fileSpacePath)
		{
			Guard.NotNull(path, "path");
			Guard.NotNull(fileSpacePath, "fileSpacePath");

			ServerResponse response = this.StorageServiceClient.LockFile(path);

			// Raise event
			UserConfiguration userConfiguration = this.ConfigurationManager.CurrentConfiguration.User;
			DateTime currentTime = DateTime.UtcNow;
			this.RaiseInternalStorageEvent(
				new LockEvent(
					path,
					response.Revision.Value,
					new ServerFileLock(path, userConfiguration.UserID, userConfiguration.DisplayName, currentTime),
					currentTime),
				fileSpacePath);
		}

		/// <summary>
		/// Unlocks file on server
		/// </summary>
		/// <param name="path">Path to file.</param>
		/// <param name="fileSpacePath">The file space path.</param>
		public void UnlockFile(ServerPath path, ServerPath fileSpacePath)
		{
			Guard.NotNull(path, "path");
			Guard.NotNull(fileSpacePath, "fileSpacePath");

			ServerResponse response = this.StorageServiceClient.UnlockFile(path);

			// Raise event
			this.RaiseInternalStorageEvent(new LockDeletedEvent(path, response.Revision.Value), fileSpacePath);
		}

		/// <summary>
		/// Requests unlock for file on server
		/// </summary>
		/// <param name="path">Path to file.</param>
		/// <param name="fileSpacePath">The file space path.</param>
		public void RequestFileUnlock(ServerPath path, ServerPath fileSpacePath)
		{
			Guard.NotNull(path, "path");
			Guard.NotNull(fileSpacePath, "fileSpacePath");

			ServerResponse response = this.StorageServiceClient.PutUnlockRequest(
				path,
				this.ConfigurationManager.CurrentConfiguration.User.UserID);

			// Raise event
			UserConfiguration userConfiguration = this.ConfigurationManager.CurrentConfiguration.User;
			this.RaiseInternalStorageEvent(
				new UnlockRequestEvent(
					path,
					response.Revision.Value,
					new UnlockRequest(path, userConfiguration.UserID, userConfiguration.DisplayName)),
				fileSpacePath);
		}

		/// <summary>
		/// Gets file versions.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>Returns versions.</returns>
		public ClientFileVersionsInfo GetFileVersions(ServerPath path)
		{
			Guard.NotNull(path, "path");

			ServerResponse<Sync.Common.Entities.FileSystem.ServerFileVersionInfo[]> versions = this.StorageServiceClient.GetFileVersions(path);

			if (versions.Revision.HasValue)
			{
				FileVersionInfo[] versionInfos = versions.Data.Select(
					x => new FileVersionInfo
					{
						Hash = x.Hash,
						AuthorDisplayName = x.AuthorDisplayName,
						ModificationDate = x.LastModifiedDate,
						IsAuthoredByCurrentUser = x.AuthorIdentity == this.ConfigurationManager.CurrentConfiguration.User.UserID,
						Size = (long)x.Size,
						VersionNumber = x.VersionNumber
					}).ToArray();

				return new ClientFileVersionsInfo(versions.Revision.Value, versionInfos);
			}

			throw new Exception("Failed to get versions with revision");
		}
	}
}
