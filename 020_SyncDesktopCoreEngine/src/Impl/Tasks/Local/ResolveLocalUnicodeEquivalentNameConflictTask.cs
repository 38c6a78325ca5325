/*
 * Moves a downloaded local item out of a Unicode-equivalent name clash by renaming it to a
 * conflicting-copy name, then reports a sync issue. AreConditionsSatisfied adds two checks to the
 * base ones: the item manager still reports such a conflict for the item ID, and the local base
 * version is fully downloaded. ProcessItem checks conditions and builds a candidate name in the
 * same parent folder. It probes for a free path with a pause per try, checks again, renames, and
 * records the rename as a move indexing request. The constructor sets ActivityCompletionTime to
 * AfterIndexing.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using System;
using System.Collections.Generic;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    public class ResolveLocalUnicodeEquivalentNameConflictTask : LocalItemTask<IItem, ItemDto>
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The constructor's DTO, kept for GetLogMessageProperties, which reads paths and type from
        /// it rather than from ItemToProcess.
        /// </summary>
        private readonly ItemDto item;
        private readonly ITimeService timeService;
        private readonly IAwaiter awaiter;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;
        private static readonly TimeSpan GetNextNameDelay = TimeSpan.FromMilliseconds(100);

        public ResolveLocalUnicodeEquivalentNameConflictTask(ItemDto item, ItemState itemState, IItemManager itemManager, IFileSystem fileSystem, ITimeService timeService, IAwaiter awaiter, ISyncIssuesTrackingService syncIssuesTrackingService)
            : base(ClassLogger, item, itemState, itemManager, fileSystem)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(awaiter, "awaiter");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");

            this.item = item;
            this.timeService = timeService;
            this.awaiter = awaiter;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
            this.ActivityCompletionTime = ActivityCompletionTime.AfterIndexing;
        }

        #region Overrides

        protected override bool AreConditionsSatisfied()
        {
            // Short-circuits: the conflict lookup and the version-state check run only when the
            // base conditions pass.
            return base.AreConditionsSatisfied() && this.ItemManager.HasUnicodeEquivalentNameConflict(this.ItemToProcess.ID) && this.ItemToProcess.LocalVersionBase.State == ItemVersionState.DownloadedCompletely;
        }

        protected override void ProcessItem()
        {
            this.CheckConditions();

            this.Logger.Debug("Resolving unicode equivalent name conflict locally ...");

            FileSystemEntryType itemType = this.ItemToProcess.GetFileSystemEntryType();
            LocalPath localPath = this.ItemToProcess.PathMapping.LocalPath;
            // The copy name is derived from the current name and the entry type, then placed
            // beside the original in the same parent.
            string conflictingCopyName = UnicodeEquivalentNameConflictHelper.GenerateConflictingCopyName(itemType, localPath.Name);
            LocalPath targetPath = localPath.Parent.Append(conflictingCopyName);
            // Repeats while the candidate exists, taking the next available path each round and
            // pausing 100 ms.
            while (this.FileSystem.FileSystemEntryExists(targetPath))
            {
                targetPath = this.ItemManager.GetNextAvailablePath(targetPath, itemType);

                this.awaiter.Await(GetNextNameDelay, this.timeService, this.CancellationToken);
            }

            // Rechecked because the probe loop may have waited several delays, during which the
            // conflict or download state could have changed.
            this.CheckConditions();

            this.Logger.Info("Rename {0} '{1}' to '{2}'.", itemType, localPath, targetPath);
            if (itemType == FileSystemEntryType.File)
            {
                this.FileSystem.RenameFile(localPath, targetPath.Name);
            }
            else
            {
                this.FileSystem.RenameFolder(localPath, targetPath.Name);
            }
            // Records one move from localPath to targetPath instead of two separate index
            // requests.
            this.IndexingRequest = new LocalMoveIndexingRequest(new LocalItemKey(targetPath, itemType), localPath);

            // A File maps to the file issue type; any other entry type is reported as a folder
            // conflict.
            this.syncIssuesTrackingService.ReportSyncIssue(
                itemType == FileSystemEntryType.File ? SyncIssueTypes.LocalUnicodeEquivalentFileNameConflict : SyncIssueTypes.LocalUnicodeEquivalentFolderNameConflict,
                new AffectedItemInfo(this.ItemToProcess.PathMapping.LocalPath, this.ItemToProcess.PathMapping.ServerPath));
        }

        protected override LogLevel GetExceptionLogLevel(Exception e)
        {
            // Path-conflict exceptions are logged as warnings; all others keep the base level.
            return e.GetCategory() == ExceptionCategory.LocalPathConflicts ? LogLevel.Warn : base.GetExceptionLogLevel(e);
        }

        protected override IEnumerable<NameValue> GetLogMessageProperties()
        {
            // Adds local path, server path, upper-case item ID and entry type to the base log
            // properties.
            return base.GetLogMessageProperties().Append(new NameValue("LocalPath", this.item.PathMapping.LocalPath), new NameValue("ServerPath", this.item.PathMapping.ServerPath), new NameValue("ItemID", this.ItemID.ToUpperString()), new NameValue("ItemType", this.item.GetFileSystemEntryType()));
        }

        #endregion
    }
}
