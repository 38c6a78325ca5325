/*
 * Renames a local file or folder whose name conflicts, to the next free name, and tells indexing
 * about the move. DoWork takes the item manager's write lock and checks that the conflict still
 * needs resolving, or else cancels the task. It asks for candidate paths until one is not taken on
 * disk, then renames the entry in place. After the lock is released it reports a file or folder
 * name-conflict issue. Business-category exceptions are logged at Warn, and log entries carry the
 * local path, item ID and item type.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Threading;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public class ResolveNameConflictTask : Task, ILocalItemTask
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// This wait runs after each candidate name is obtained, including the first, so every
		/// rename takes at least 100 ms. It is also the point where cancellation is observed.
		/// </summary>
		private static readonly TimeSpan GetNextNameDelay = TimeSpan.FromMilliseconds(100);

		private readonly ItemDto item;
		private readonly IItemManager itemManager;
		private readonly IFileSystem fileSystem;
		private readonly ITimeService timeService;
		private readonly IAwaiter awaiter;
		private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

		public ResolveNameConflictTask(
			ItemDto item,
			IItemManager itemManager,
			IFileSystem fileSystem,
			ITimeService timeService,
			IAwaiter awaiter,
			ISyncIssuesTrackingService syncIssuesTrackingService)
			: base(ClassLogger)
		{
			Guard.NotNull(item, "item");
			Guard.NotNull(itemManager, "itemManager");
			Guard.NotNull(fileSystem, "fileSystem");
			Guard.NotNull(timeService, "timeService");
			Guard.NotNull(awaiter, "awaiter");
			Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

			this.item = item;
			this.itemManager = itemManager;
			this.fileSystem = fileSystem;
			this.timeService = timeService;
			this.awaiter = awaiter;
			this.syncIssuesTrackingService = syncIssuesTrackingService;
		}

		public Guid ItemID
		{
			get
			{
				return item.ID;
			}
		}
		public ItemState ItemState
		{
			get
			{
				return ItemState.ResolvingNameConflict;
			}
		}
		/// <summary>
		/// This fixed value means the activity always completes after indexing, unlike
		/// LocalItemTask, where subclasses may change it.
		/// </summary>
		public ActivityCompletionTime ActivityCompletionTime
		{
			get
			{
				return ActivityCompletionTime.AfterIndexing;
			}
		}
		public LocalIndexingRequest IndexingRequest { get; private set; }
        protected override LogLevel StartFinishLogLevel
		{
			get
			{
				return LogLevel.Info;
			}
		}


		protected override void DoWork()
		{
			FileSystemEntryType entryType = item.GetFileSystemEntryType();
			LocalPath oldPath = item.PathMapping.LocalPath;
			LocalPath newPath = oldPath;

			using (itemManager.AcquireLock(LockMode.Write))
			{
				// If the conflict no longer needs resolving, the task ends as canceled rather than
				// failed.
				if (!itemManager.ShouldResolveNameConflict(item.ID))
				{
					throw new OperationCanceledException();
				}

				// Each candidate is derived from the previous one, not from the original path. The
				// loop repeats while anything, file or folder, exists at the candidate path on
				// disk.
				do
				{
					newPath = itemManager.GetNextAvailablePath(newPath, entryType);
					awaiter.Await(GetNextNameDelay, timeService, CancellationToken);
				} while (fileSystem.FileSystemEntryExists(newPath));

				Logger.Info("Renaming {0} '{1}' to '{2}'.", entryType, oldPath, newPath.Name);
				// Only the new name is passed, so the entry keeps its parent folder; only its name
				// changes.
				if (entryType == FileSystemEntryType.File)
				{
					fileSystem.RenameFile(oldPath, newPath.Name);
				}
				else
				{
					fileSystem.RenameFolder(oldPath, newPath.Name);
				}

				// This move request pairs the new key with the old path, so indexing can treat the
				// entry as renamed.
				IndexingRequest = new LocalMoveIndexingRequest(
					new LocalItemKey(newPath, item.GetFileSystemEntryType()),
					oldPath);
			}

			// This runs only if the rename did not throw. The affected local path is still the
			// pre-rename path held by item.
			syncIssuesTrackingService.ReportSyncIssue(entryType == FileSystemEntryType.File ? SyncIssueTypes.FileNameConflict : SyncIssueTypes.FolderNameConflict,
				new AffectedItemInfo(item.PathMapping.LocalPath, item.PathMapping.ServerPath));
		}

		protected override LogLevel GetExceptionLogLevel(Exception e)
		{
			// Non-business exceptions keep the base log level; business ones are lowered to Warn.
			if (e.GetCategory() != ExceptionCategory.Business)
			{
				return base.GetExceptionLogLevel(e);
			}
			return LogLevel.Warn;
		}

		protected override IEnumerable<NameValue> GetLogMessageProperties()
		{
			// The item ID is logged in upper case, next to the local path and the entry type.
			return base.GetLogMessageProperties().Append(
				new NameValue("LocalPath", item.PathMapping.LocalPath),
				new NameValue("ItemID", ItemID.ToUpperString()),
				new NameValue("ItemType", item.GetFileSystemEntryType()));
		}
	}
}
