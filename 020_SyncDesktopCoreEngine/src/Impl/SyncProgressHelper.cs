/*
 * Computes a snapshot of remaining upload and download work for the sync engine. It returns the
 * default progress when the item manager is not running or has nothing to sync; otherwise it takes
 * the running transfer tasks with a known size, adds the queued files that no task is moving yet,
 * and combines both with averaged speed and per-request overhead counters into one
 * FileTransferProgress per direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl
{
    internal static class SyncProgressHelper
    {
        public static SyncProgress CalculateSyncProgress(ISyncEngineContext context)
        {
            // A stopped item manager means there is nothing meaningful to report.
            if (((Common.Services.Impl.Service)context.ItemManager).Status != ServiceStatus.Running)
            {
                return SyncProgress.Default;
            }

            if (!context.ItemManager.IsSyncNeeded)
            {
                return SyncProgress.Default;
            }

            // Tasks whose TotalBytes is still unknown are left out, since their remaining bytes
            // could not be computed.
            FileTransferTask[] activeTransferTasks = context.SyncTaskScheduler
                .GetScheduledTasks()
                .OfType<FileTransferTask>()
                .Where(task => task.Status == TaskStatus.Running &&
                               task.TransferState.TotalBytes.HasValue)
                .ToArray();

            // IDs of files already being moved by a task, so they are not counted a second time as
            // pending.
            var transferringItems = new HashSet<Guid>(activeTransferTasks.Select(t => t.ItemID));

            long pendingDownloadBytes = 0;
            int pendingDownloadFiles = 0;

            long pendingUploadBytes = 0;
            int pendingUploadFiles = 0;

            using (context.ItemManager.AcquireLock(Common.Threading.LockMode.Read))
            {
                // Checked again under the read lock because the sync-needed flag can change after
                // the first check.
                if (!context.ItemManager.IsSyncNeeded)
                {
                    return SyncProgress.Default;
                }

                foreach (FileDto pendingTransferItem in context.ItemManager.GetFilesBeingTransferred())
                {
                    if (!transferringItems.Contains(pendingTransferItem.ID))
                    {
                        // Only new or renamed pending items count as uploads and are sized by
                        // their local version; every other state counts as a download sized by the
                        // server version.
                        if (pendingTransferItem.State.IsOneOf(ItemState.RenameItemSyncPending, ItemState.NewItemSyncPending))
                        {
                            pendingUploadFiles++;
                            pendingUploadBytes += pendingTransferItem.LocalVersion.Metadata.Size;
                        }
                        else
                        {
                            pendingDownloadFiles++;
                            pendingDownloadBytes += pendingTransferItem.ServerVersion.Metadata.Size;
                        }
                    }
                }
            }

            var serverRequestOverheadHistory = context.FileTransferManager.PerformanceCounters.ServerRequestOverheadHistory;

            // Upload overhead is the average server request overhead plus the average time to
            // upload a first part, divided by the task slots for new items to spread it over
            // parallel uploads.
            var uploadTransferOverhead =
                serverRequestOverheadHistory.GetAggregate().Average + context.FileTransferManager.PerformanceCounters.FirstPartUploadTimeHistory.GetAggregate().Average;

            // Download overhead is the same request overhead spread over the server-change slots;
            // for example 2 s over 4 slots gives 0.5 s.
            TimeSpan downloadTransferOverhead =
                serverRequestOverheadHistory.GetAggregate().Average.DivideBy(context.SyncTaskScheduler.GetTotalTaskSlotCount(ItemState.ServerChangeSyncPending));

            var uploadProgress = GetFileTransferProgress(
                pendingUploadBytes,
                pendingUploadFiles,
                FileTransferType.Upload,
                activeTransferTasks,
                (int)context.FileTransferManager.PerformanceCounters.UploadSpeedHistory.GetAggregate().Average,
                uploadTransferOverhead.DivideBy(context.SyncTaskScheduler.GetTotalTaskSlotCount(ItemState.NewItemSyncPending)));

            return new SyncProgress(
                GetFileTransferProgress(
                    pendingDownloadBytes,
                    pendingDownloadFiles,
                    FileTransferType.Download,
                    activeTransferTasks,
                    (int)context.FileTransferManager.PerformanceCounters.DownloadSpeedHistory.GetAggregate().Average,
                    downloadTransferOverhead),
                uploadProgress);
        }

        /// <summary>
        /// Adds this direction's running tasks to the pending totals. Remaining bytes are pending
        /// bytes plus the untransferred remainder of each task: 1000 pending bytes in 2 files plus
        /// one task with 500 total and 200 transferred gives 1300 bytes and 3 files.
        /// </summary>
        private static FileTransferProgress GetFileTransferProgress(long pendingBytes, int pendingFiles, FileTransferType transferType, IEnumerable<FileTransferTask> activeTasks, int speed, TimeSpan transferOverhead)
        {
            int activeFiles = 0;
            long totalBytesTransferring = 0;
            long bytesTransferring = 0;

            foreach (FileTransferTask task in activeTasks.Where(task => task.FileTransferType == transferType))
            {
                activeFiles++;
                bytesTransferring += task.TransferState.TransferredBytes;
                totalBytesTransferring += task.TransferState.TotalBytes.GetValueOrDefault();
            }

            return new FileTransferProgress(
                pendingBytes + totalBytesTransferring - bytesTransferring,
                pendingFiles + activeFiles,
                speed,
                transferType,
                transferOverhead);
        }
    }
}
