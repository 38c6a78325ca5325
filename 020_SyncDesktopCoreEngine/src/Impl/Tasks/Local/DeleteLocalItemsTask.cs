/*
 * Deletes local files and folders for a batch of items and reports each failed deletion as a sync
 * issue. The work itself is passed to DeleteHelper, with the file system and entry filter. The
 * base class receives the item state and version type from the two properties here and keeps the
 * results in DeleteResults.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public class DeleteLocalItemsTask : DeleteItemsTask
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		private readonly IFileSystem fileSystem;
		private readonly IFileSystemEntryFilter fileSystemEntryFilter;
		private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

		public DeleteLocalItemsTask(
			IEnumerable<ItemDto> itemsToDelete,
			IItemManager itemManager,
			IFileSystem fileSystem,
			IFileSystemEntryFilter fileSystemEntryFilter,
			ISyncIssuesTrackingService syncIssuesTrackingService)
			: 
			base(ClassLogger, itemsToDelete, itemManager)
		{
			Guard.NotNull(fileSystem, "fileSystem");
			Guard.NotNull(fileSystemEntryFilter, "fileSystemEntryFilter");
			Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

			this.fileSystem = fileSystem;
			this.fileSystemEntryFilter = fileSystemEntryFilter;
			this.syncIssuesTrackingService = syncIssuesTrackingService;
		}

		/// <summary>
		/// This is the state the items are in while this task runs.
		/// </summary>
		public override ItemState ItemState
		{
			get
			{
				return ItemState.DeletingLocal;
			}
		}
		/// <summary>
		/// It marks the deletion as acting on the local version of the items rather than the server
		/// version.
		/// </summary>
		protected override ItemVersionType ItemVersionType
		{
			get
			{
				return ItemVersionType.Local;
			}
		}

		protected override void DoWork()
		{
			DeleteHelper deleteHelper = new DeleteHelper(
				fileSystem,
				fileSystemEntryFilter);

			// The results must be stored before ReportDeletionFailures runs, because it reads them
			// back from DeleteResults.
			DeleteResults = deleteHelper.DeleteItems(ItemsToDelete);

			ReportDeletionFailures();
		}

		private void ReportDeletionFailures()
		{
			// Every result with Successfull false produces one ErrorDeletingPhysicalFile issue,
			// carrying both the local and the server path of the item.
			foreach (DeleteResult result in DeleteResults.Where(r => !r.Successfull))
			{
				syncIssuesTrackingService.ReportSyncIssue(SyncIssueTypes.ErrorDeletingPhysicalFile,
					new AffectedItemInfo(result.Item.PathMapping.LocalPath, result.Item.PathMapping.ServerPath));
			}
		}
	}
}
