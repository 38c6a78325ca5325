/*
 * Renames an item on the server to a conflicting-copy name when it has an alternate-name conflict
 * and is active on the server but not locally. ProcessItem picks the path to rename, generates a
 * name, asks the file manager for a free variant and calls MoveItem, retrying while the server
 * reports that the name exists. It then blocks until the item manager's file space revision
 * reaches the revision returned by the move. Finally it reports a sync issue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.Common;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Desktop.Core.Items.Events;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
    /// <summary>
    /// Resolves alternate name conflict on server.
    /// </summary>
    public class ResolveServerAlternateNameConflictTask : ItemTask<IItem, ItemDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// item and itemManager hold the same references as ItemToProcess and ItemManager.
        /// </summary>
        private readonly ItemDto item;
        private readonly IItemManager itemManager;
        private readonly IFileManager fileManager;
        private readonly IStorageServiceClient storageServiceClient;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        /// <summary>
        /// Initializes a new instance of <see cref="ResolveServerAlternateNameConflictTask"/> class.
        /// </summary>
        /// <param name="item">Value of the <see cref="ItemTask{TItem, TItemDto}.ItemToProcess"/> property.</param>
        /// <param name="itemManager">Value of the <see cref="IItemTask.ItemManager"/> property.</param>
        /// <param name="fileManager">Value of the <see cref="ResolveServerAlternateNameConflictTask.fileManager"/> field.</param>
        public ResolveServerAlternateNameConflictTask(ItemDto item, ItemState itemState, IItemManager itemManager, IFileManager fileManager, IStorageServiceClient storageServiceClient, ISyncIssuesTrackingService syncIssuesTrackingService)
            : base(ClassLogger, item, itemState, itemManager)
        {
            Guard.NotNull(item, nameof(item));

            this.item = item;
            this.itemManager = itemManager;
            this.fileManager = fileManager;
            this.storageServiceClient = storageServiceClient;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        /// <summary>
        /// Besides the state match, the item must still have an alternate-name conflict, its server
        /// version must be active and its local version must not be.
        /// </summary>
        protected override bool AreConditionsSatisfied()
        {
            return base.AreConditionsSatisfied()
                && itemManager.HasAlternateNameConflict(ItemToProcess.ID)
                && ItemToProcess.ServerVersionBase.State == ItemVersionState.Active
                && ItemToProcess.LocalVersionBase.State != ItemVersionState.Active;
        }

        /// <summary>
        /// Resolves action.
        /// </summary>
        protected override void ProcessItem()
        {
            CheckConditions();

            Logger.Warn("Resolving alternate name conflict on server...");

            ServerPath itemServerPath;
            ServerPath serverFileSpacePath;
            // For a folder with a link path, the link itself is renamed, and the revision awaited
            // is that of the current user's file space instead of the item's.
            var link = ItemToProcess as FolderDto;
            if (link?.LinkPath != null)
            {
                //need to rename link name.
                itemServerPath = link.LinkPath;
                serverFileSpacePath = itemManager.GetCurrentUserFileSpace().ServerFileSpacePath;
            }
            else
            {
                itemServerPath = ItemToProcess.PathMapping.ServerPath;
                serverFileSpacePath = ItemToProcess.ServerFileSpacePath;
            }

            var type = ItemToProcess.GetFileSystemEntryType();
            // Generated once from the original name; each retry only asks the file manager for a
            // free variant of it.
            var newName = AlternateNameConflictHelper.GenerateConflictingCopyName(type, itemServerPath.Name);
            ServerResponse response = null;
            do
            {
                // Rechecked on every pass, so the loop ends with an exception if the conflict is
                // resolved elsewhere or the item's state changes.
                CheckConditions();

                var newPath = itemServerPath.Parent.Append(newName);
                // The file manager supplies a name under the same parent, which replaces the last
                // segment.
                newPath = newPath.Parent.Append(fileManager.GetAvailableName(newPath, type));

                CheckConditions();

                if (link?.LinkPath != null)
                {
                    Logger.Info("Rename link from '{0}' to '{1}'", itemServerPath, newPath);
                }
                else
                {
                    Logger.Info("Rename {0} '{1}' to '{2}'.", type, itemServerPath, newPath);
                }

                try
                {
                    response = storageServiceClient.MoveItem(itemServerPath, newPath, ItemToProcess.ServerRevision);
                }
                catch (StorageServiceException ex)
                {
                    // Only ItemAlreadyExists is swallowed: response stays null and the loop
                    // retries with a newly chosen name. Any other storage error propagates. The
                    // loop has no retry count; it ends on success, another error or failed
                    // conditions.
                    if(ex.ErrorCode != StorageServiceErrorCode.ItemAlreadyExists)
                    {
                        throw;
                    }
                }
            } while (response == null);

            {
                //waiting, when Client.App consume changes and update filespace revision.
                WaitFilespaceRevisionEventAsync(serverFileSpacePath, response.Revision.Value).Wait();
            }

            // Folders are reported as AncestorRenamed and everything else as ItemRenamed, using
            // the paths of the DTO captured at construction.
            syncIssuesTrackingService.ReportSyncIssue(type == FileSystemEntryType.Folder ? SyncIssueTypes.AncestorRenamed : SyncIssueTypes.ItemRenamed,
                new AffectedItemInfo(
                    item.PathMapping.LocalPath,
                    item.PathMapping.ServerPath
                ));
        }

        private Task WaitFilespaceRevisionEventAsync(ServerPath fileSpaceServerPath, long targetFilespaceRevision)
        {
            var tcs = new TaskCompletionSource<object>();

            // Runs on any ItemChanged event, not only for this item, and re-reads the revision. A
            // failed read faults the wait, and TrySet* ignores calls after completion.
            Action onRevisionUpdateAction = () =>
            {
                try
                {
                    var fileSpaceRevision = itemManager.GetServerFileSpaceRevision(fileSpaceServerPath);
                    if (fileSpaceRevision >= targetFilespaceRevision)
                    {
                        tcs.TrySetResult(null);
                    }
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            };

            EventHandler<ItemChangedEventArgs> onItemChanged = (s, e) =>
            {
                onRevisionUpdateAction();
            };

            // Subscribing before the first check means an update that lands between the check and
            // the subscription is not missed.
            itemManager.ItemChanged += onItemChanged;

            //perhaps event is already recieved and it's time to recheck condition
            onRevisionUpdateAction();

            // The continuation always unsubscribes, and on failure rethrows the fault wrapped in a
            // new AggregateException.
            return tcs.Task.ContinueWith(task =>
            {
                //cleanup
                itemManager.ItemChanged -= onItemChanged;
                if (task.IsFaulted)
                {
                    throw new AggregateException(task.Exception);
                }
            });
        }

        /// <summary>
        /// Appends LocalPath, ServerPath and ItemID on top of those the base constructor added,
        /// plus ItemType, so those three names appear twice.
        /// </summary>
        protected override IEnumerable<NameValue> GetLogMessageProperties()
        {
            return base.GetLogMessageProperties().Append(
                new NameValue("LocalPath", item.PathMapping.LocalPath),
                new NameValue("ServerPath", item.PathMapping.ServerPath),
                new NameValue("ItemID", ItemID.ToUpperString()),
                new NameValue("ItemType", item.GetFileSystemEntryType()));
        }
    }
}
