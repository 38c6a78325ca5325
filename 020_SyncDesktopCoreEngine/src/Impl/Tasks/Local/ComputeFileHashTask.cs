/*
 * Hashes a local file's content and hands the result, with its timestamps and size, to indexing as
 * a metadata update. ProcessItem opens the file with shared access, reads its info, hashes the
 * open stream, then reads the info again and discards the hash if the file vanished or changed in
 * between. The outcome is left in IndexingRequest. On a not-found error, a request to re-index the
 * path is left there instead, and the exception still propagates.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public class ComputeFileHashTask : LocalItemTask<IFile, FileDto>
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		private readonly IHasher hasher;

		public ComputeFileHashTask(
			FileDto file,
			ItemState itemState,
			IItemManager itemManager,
			IFileSystem fileSystem,
			IHasher hasher)
			: base(ClassLogger, file, itemState, itemManager, fileSystem)
		{
			Guard.NotNull(hasher, "hasher");

			this.hasher = hasher;
		}

		/// <summary>
		/// These empty overrides replace the base start and finish logging for this task; the debug
		/// line after hashing reports the timing instead.
		/// </summary>
		protected override void LogTaskStarted()
		{
		}
		
		protected override void LogTaskFinished()
		{
		}

		protected override void ProcessItem()
		{
			LocalPath filePath = ItemToProcess.PathMapping.LocalPath;
			try
			{
				using (var timeMeasurement = new TimeMeasurement())
				{
					// Sharing read, write and delete lets other processes keep using the file
					// while it is hashed, which is why the file is checked again after hashing.
					using (var fileStream = FileSystem.OpenFile(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read,
						System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete))
					{
						FileInfo oldFileInfo = FileSystem.GetFileInfo(filePath);
						if (oldFileInfo == null)
						{
							// If a file is deleted after the OpenFile call, OpenFile still returns
							// a file stream (with length zero)! Therefore the file must be checked
							// using GetFileInfo:
							throw new SyncException("File has been deleted.");
						}
						
						FileHash oldFileHash = hasher.ComputeHash(fileStream, CancellationToken);
						
						// If a file has been deleted while hashing, ComputeHash return hash of zero, since
						// the opened stream is kept open by the process.
						CheckFileChangedOrDeleted(oldFileInfo);
						
						// The metadata comes from the info read before hashing; the check above
						// has just confirmed that creation time, modification time and size still
						// match it.
						FileMetadata oldFileMetaData = new FileMetadata(
							oldFileInfo.CreationDate,
							oldFileInfo.LastModifiedDate,
							oldFileInfo.Size,
							oldFileHash,
							0,
							oldFileInfo.AlternateName);

						IndexingRequest = new LocalFileMetadataUpdateRequest(
							filePath,
							oldFileMetaData);
						Logger.Debug("Hashed file '{0}' in {1}ms. File size: {2:N0}", filePath, timeMeasurement.ElapsedMilliseconds, oldFileInfo.Size);
					}
				}
			}
			catch (System.Exception e)
			{
				// Only these two exception types set the re-check request, so the caller gets a
				// request to index the path even though the task fails.
				if (e is System.IO.FileNotFoundException || e is System.IO.DirectoryNotFoundException)
				{
					Logger.Debug("File or directory not found. Scheduling file re-check for '{0}'", filePath);
					IndexingRequest = new LocalIndexingRequest(new LocalItemKey(filePath, FileSystemEntryType.File));
				}

				throw;
			}
		}

		/// <summary>
		/// Any difference in creation time, modification time or size throws. For example, a size
		/// of 1000 before hashing and 1200 after gives "File has changed."
		/// </summary>
		private void CheckFileChangedOrDeleted(FileInfo oldFileInfo)
		{
			FileInfo newFileInfo = FileSystem.GetFileInfo(oldFileInfo.Path);
			if (newFileInfo == null)
			{
				throw new SyncException("File has been deleted.");
			}
			if (oldFileInfo.CreationDate != newFileInfo.CreationDate
				|| oldFileInfo.LastModifiedDate != newFileInfo.LastModifiedDate
				|| oldFileInfo.Size != newFileInfo.Size)
			{
				throw new SyncException("File has changed.");
			}
		}
	}
}
