/*
 * Renames a server item whose name clashes with a Unicode-equivalent name to a free conflict-copy
 * name. It then waits until the local record of the file space reaches the revision of that
 * rename, and reports a sync issue. The task applies only while the conflict is flagged, the
 * server version is loaded and the local version is not. Conditions are checked again during the
 * retry loop. Each attempt that fails with NameIsNotAvailable leads to a new available name. The
 * wait subscribes to ItemManager.ItemChanged and compares file space revisions on each event.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
	public class ResolveServerUnicodeEquivalentNameConflictTask : ItemTask<IItem, ItemDto>
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		private readonly ItemDto item;
		private readonly IFileManager fileManager;
		private readonly IStorageServiceClient storageServiceClient;
		private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

		public ResolveServerUnicodeEquivalentNameConflictTask(ItemDto item, ItemState itemState, IItemManager itemManager,
			IFileManager fileManager, IStorageServiceClient storageServiceClient, ISyncIssuesTrackingService syncIssuesTrackingService)
			: base(ClassLogger, item, itemState, itemManager)
		{
			Guard.NotNull(fileManager, "fileManager");
			Guard.NotNull(storageServiceClient, "storageServiceClient");
			Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

			this.item = item;
			this.fileManager = fileManager;
			this.storageServiceClient = storageServiceClient;
			this.syncIssuesTrackingService = syncIssuesTrackingService;
		}


		protected override bool AreConditionsSatisfied()
		{
			return base.AreConditionsSatisfied()
				&& ItemManager.HasUnicodeEquivalentNameConflict(ItemToProcess.ID)
				&& ItemToProcess.ServerVersionBase.State == ItemVersionState.Loaded
				&& ItemToProcess.LocalVersionBase.State != ItemVersionState.Loaded;
		}

		protected override void ProcessItem()
		{
			CheckConditions();

			Logger.Warn("Resolving unicode equivalent name conflict on server...");

			ServerPath itemPath, fileSpacePath;

			var link = ItemToProcess as FolderDto;
			// A link is renamed at its link path and tracked in the current user's file space, not
			// the item's own file space.
			if (link?.LinkPath != null)
			{
				itemPath = link.LinkPath;
				fileSpacePath = ItemManager.GetCurrentUserFileSpace().ServerFileSpacePath;
			}
			else
			{
				itemPath = ItemToProcess.PathMapping.ServerPath;
				fileSpacePath = ItemToProcess.ServerFileSpacePath;
			}

			var entryType = ItemToProcess.GetFileSystemEntryType();
			// The base copy name comes once from the original name. Each retry varies only what
			// GetAvailableName returns for it.
			var copyName = UnicodeEquivalentNameConflictHelper.GenerateConflictingCopyName(entryType, itemPath.Name);

			ServerResponse response = null;

			do
			{
				CheckConditions();

				var copyPath = itemPath.Parent.Append(copyName);
				// GetAvailableName receives the full candidate path and returns only a name, so
				// the name is joined to the parent again.
				copyPath = copyPath.Parent.Append(fileManager.GetAvailableName(copyPath, entryType));

				CheckConditions();

				if (link?.LinkPath != null)
				{
					Logger.Info("Rename link from '{0}' to '{1}'", itemPath, copyPath);
				}
				else
				{
					Logger.Info("Rename {0} '{1}' to '{2}'.", entryType, itemPath, copyPath);
				}

				try
				{
					response = storageServiceClient.MoveItem(itemPath, copyPath, ItemToProcess.ServerRevision);
				}
				catch (StorageServiceException ex)
				{
					// A taken name leaves response null, so continue goes to the loop condition
					// and tries a new name. Any other server error ends the task.
					if(ex.ErrorCode == StorageServiceErrorCode.NameIsNotAvailable)
					{
						continue;
					}

					throw;
				}
			}
			while (response == null);

			// Blocks until the file space revision has reached the rename's revision, so the issue
			// is reported only after the local view shows the new name.
			WaitFilespaceRevisionEventAsync(fileSpacePath, response.Revision.Value).Wait();

			// The affected paths come from PathMapping even when a link path was renamed.
			syncIssuesTrackingService.ReportSyncIssue(entryType == FileSystemEntryType.File 
						? SyncIssueTypes.FileRenamedUnicodeEquivalentNameDuplicate 
						: SyncIssueTypes.FolderRenamedUnicodeEquivalentNameDuplicate, 
					new AffectedItemInfo(ItemToProcess.PathMapping.LocalPath, ItemToProcess.PathMapping.ServerPath));
		}

		protected override System.Collections.Generic.IEnumerable<Sync.Common.Utils.NameValue> GetLogMessageProperties()
		{
			// Values are read from the item passed to the constructor.
			return base.GetLogMessageProperties().Append(
				new Sync.Common.Utils.NameValue("LocalPath", item.PathMapping.LocalPath),
				new Sync.Common.Utils.NameValue("ServerPath", item.PathMapping.ServerPath),
				new Sync.Common.Utils.NameValue("ItemID", ItemID.ToUpperString()),
				new Sync.Common.Utils.NameValue("ItemType", item.GetFileSystemEntryType()));
		}

		/// <summary>
		/// Returns a task that completes once the file space revision is at least the target, for
		/// example 42 once it reaches 42 or more.
		/// </summary>
		private Task WaitFilespaceRevisionEventAsync(ServerPath fileSpaceServerPath, long targetFilespaceRevision)
		{
			var tcs = new TaskCompletionSource<object>();

			Action onRevisionUpdateAction = () =>
			{
				try
				{
					if (ItemManager.GetServerFileSpaceRevision(fileSpaceServerPath) >= targetFilespaceRevision)
					{
						tcs.TrySetResult(null);
					}
				}
				catch (Exception e)
				{
					// A failed revision lookup faults the task instead of being lost inside the
					// event handler.
					tcs.TrySetException(e);
				}
			};

			EventHandler<ItemChangedEventArgs> handler = (s, e) => onRevisionUpdateAction();

			// The handler is subscribed before the first check, so an update between the check and
			// the subscription is not missed.
			ItemManager.ItemChanged += handler;
			// Completes at once if the revision is already reached.
			onRevisionUpdateAction();

			return tcs.Task.ContinueWith(task =>
			{
				// Unsubscribes whether the task succeeded or failed, then rethrows any failure,
				// wrapped, through Wait.
				ItemManager.ItemChanged -= handler;

				if (task.IsFaulted)
				{
					throw new AggregateException(task.Exception);
				}
			});
		}
	}
}
