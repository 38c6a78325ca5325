/*
 * Indexes linked folders from the server into the local item store, one folder at a time. Run
 * collects available linked folders that lack a server revision, plus the folders the context
 * flags for reindexing (minus the current user's filespace), and passes each one to
 * TryIndexLinkedFolder. That method skips folders that recently failed, calls IndexLinkedFolder,
 * and on success marks the folder as indexed in the context. IndexLinkedFolder fetches the
 * folder's recursive listing with permissions and tags, then feeds the entries into a deep
 * linked-folder updater opened at the listing's revision.
 */
using System;
using System.Linq;
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Utils;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Queries;
using Sync.Server.WebServices.StorageService.Client;
using Sync.Server.WebServices.StorageService.Client.Common;
using StorageService = Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
	public class IndexLinkedFolderSubTask : BaseIndexingSubTask
	{
		private static readonly TimeSpan IndexingRetryDelay = TimeSpan.FromSeconds(30);
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Holds the paths whose last attempt threw. It is built with the context's time service
		/// and the 30-second retry delay, and TryIndexLinkedFolder skips any path it still holds.
		/// </summary>
		private readonly TemporarySet<ServerPath> failedFolders;

		public IndexLinkedFolderSubTask(ServerIndexingContext context) : base(context)
		{
			failedFolders = new TemporarySet<ServerPath>(context.TimeService, IndexingRetryDelay);
		}

		public override bool Run(System.Threading.CancellationToken cancellationToken)
		{
			var result = true;
			var query = ItemQueries.Create<ILinkedFolder>()
				.Where(f => (f.ServerVersion.State == ItemVersionState.Available) && !f.HasServerRevision)
				.Build();

			foreach (ServerPath fsize in Context.ItemManager.FindFileSpaces(query).Select(f => f.PathMapping.ServerPath).ToArray())
				result &= TryIndexLinkedFolder(fsize, cancellationToken);

			var currentUserFilespacePath = Context.ItemManager.GetCurrentUserFileSpace().PathMapping.ServerPath;

			// The current user's filespace is left out of this pass. ToArray takes the whole list
			// before any folder is indexed.
			foreach (ServerPath path in Context.GetFoldersToReindex().Where(path => path != currentUserFilespacePath).ToArray())
				result &= TryIndexLinkedFolder(path, cancellationToken);

			return result;
		}

		private bool TryIndexLinkedFolder(ServerPath linkedFolderPath, System.Threading.CancellationToken cancellationToken)
		{
			if (failedFolders.Contains(linkedFolderPath)) {
				return false;
			}

			cancellationToken.ThrowIfCancellationRequested();

			try {
				IndexLinkedFolder(linkedFolderPath, cancellationToken);
				Context.MarkFolderAsIndexed(linkedFolderPath);

				return true;
			}
			catch (OperationCanceledException) {
				throw;
			}
			catch (Exception e) {
				// Connection failures are logged at info level without the exception, and any
				// other error is logged with it.
				if (e.GetCategory() == ExceptionCategory.ConnectionException) {
					Logger.Info("Failed to index linked folder: Cannot establish connection with server.");
				} else {
					Logger.ErrorException(e, "Failed to index linked folder '{0}'", linkedFolderPath);
				}

				failedFolders.Add(linkedFolderPath);

				return false;
			}
		}

		private void IndexLinkedFolder(ServerPath linkedFolderPath, System.Threading.CancellationToken cancellationToken)
		{
			Logger.Debug("Indexing folder '{0}'.", linkedFolderPath);

			using (var response = Context.StorageServiceClient.BeginGetFolderEntries(linkedFolderPath,
				null, StorageService.GetFolderEntriesOptions.RecursiveFlag
				| StorageService.GetFolderEntriesOptions.Permissions | StorageService.GetFolderEntriesOptions.Tags, 100)) {

				// The listing's revision is the one the updater is opened with.
				long revision = response.Result.Revision.Value;
				cancellationToken.ThrowIfCancellationRequested();

				ServerFileSystemEntryInfo linkedFolderEntry = null;

				using (var updater = Context.ItemManager.BeginUpdateServerLinkedFolder(linkedFolderPath, null, revision,
				FolderUpdateDepth.Deep)) {
					foreach (var data in response.Result.Data) {
						foreach (var entry in data) {
							cancellationToken.ThrowIfCancellationRequested();

							// The linked folder's own entry is not added as an item. Only its tags
							// and permissions are applied, after the loop.
							if (entry.ServerPath == linkedFolderPath) {
								linkedFolderEntry = entry;
								continue;
							}

							updater.AddItem(entry.ServerPath, ServerIndexerUtils.ConvertMetadata(entry));

							var file = entry as ServerFileInfo;
							if (file != null && file.Details.FileLock != null) {
								updater.AddFileLock(file.Details.FileLock);
							}
						}
					}

					if (linkedFolderEntry != null) {
						updater.SetTags(linkedFolderEntry.ServerPath, FileSystemEntryType.Folder, linkedFolderEntry.Tags);
						updater.SetPermissions(linkedFolderEntry.ServerPath, FileSystemEntryType.Folder, linkedFolderEntry.Permissions);
					} else {
						Logger.Error("IndexedLinkedFolderSubTask: Linked folder has not received and will not be updated");
					}

					// Complete is reached only when nothing above threw. Otherwise the updater is
					// disposed without it.
					updater.Complete();
				}
			}

			Logger.Debug("Indexed folder '{0}'.", linkedFolderPath);
		}
	}
}
