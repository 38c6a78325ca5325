/*
 * Tracks spool files by file ID in an in-memory dictionary that is loaded from the repository on
 * start. Changes never write straight to the repository; they enqueue save, update or delete
 * commands on a transaction queue that a scheduled task processes, so the repository can lag the
 * dictionary. A second scheduled task deletes spool files whose item is gone, or is synced and not
 * in process. Dictionary access happens under the service Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Time;

namespace Sync.Desktop.Core.Engine.Impl.Spooling.Impl
{
    public sealed class SpoolManager : Service, ISpoolManager
    {
        /// <summary>
        /// Minimum batch size handed to the queue-processing task started in DoStart.
        /// </summary>
        private static readonly int DefaultSpoolRepositoryTransactionQueueMinBatchSize = 1;
        private static readonly TimeSpan DefaultSpoolRepositoryTransactionQueueTaskPeriod = TimeSpan.FromSeconds(1);

        private readonly ITaskScheduler taskScheduler;
        private readonly IFileSystem fileSystem;
        private readonly IItemManager itemManager;
        private readonly ISpoolFileInfoRepository repository;
        private readonly ITimeService timeService;
        private readonly RepositoryTransactionQueue spoolRepositoryTransactionQueue;

        /// <summary>
        /// In-memory view of the spool records, holding at most one entry per file ID.
        /// </summary>
        private readonly Dictionary<Guid, SpoolFileInfo> spoolFiles = new Dictionary<Guid, SpoolFileInfo>();
        private readonly SpoolFileInfoFactory factory = new SpoolFileInfoFactory();

        public SpoolManager(ITaskScheduler taskScheduler, IFileSystem fileSystem, IItemManager itemManager,
                            ISpoolFileInfoRepository repository, ITimeService timeService)
        {
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(repository, "repository");
            Guard.NotNull(timeService, "timeService");
            
            this.taskScheduler = taskScheduler;
            this.fileSystem = fileSystem;
            this.itemManager = itemManager;
            this.repository = repository;
            this.timeService = timeService;
            // Wraps the same repository; commands pile up here until the queue task started in
            // DoStart applies them.
            this.spoolRepositoryTransactionQueue = new RepositoryTransactionQueue(repository, repository.DisplayName);
        }

        public SpoolFileInfo FindSpoolFileInfo(Guid fileID)
        {
            lock (Lock)
            {
                SpoolFileInfo fileInfo;
                // TryGetValue leaves the out value null for an unknown ID, so a missing file
                // returns null.
                spoolFiles.TryGetValue(fileID, out fileInfo);
                return fileInfo;
            }
        }

        public SpoolFileInfo EnsureSpoolFileInfo(Guid fileID, FileTransferType transferType, FileHash sourceHash, LocalPath spoolStoragePath)
        {
            Guard.NotNull(sourceHash, "sourceHash");
            Guard.NotNull(spoolStoragePath, "spoolStoragePath");

            lock (Lock)
            {
                SpoolFileInfo spoolFileInfo;
                if (spoolFiles.TryGetValue(fileID, out spoolFileInfo))
                {
                    // An entry for another transfer type or source hash is stale: its spool file
                    // and record are removed and a new entry is created. For example, an upload
                    // entry followed by a download request for the same file ID gets replaced.
                    if (spoolFileInfo.TransferType != transferType ||
                        spoolFileInfo.SourceHash != sourceHash)
                    {
                        // DeleteSpoolFile takes Lock again; lock is reentrant for the same thread,
                        // so this does not block.
                        DeleteSpoolFile(fileID);
                        spoolFileInfo = null;
                    }
                }
                if (spoolFileInfo == null)
                {
                    spoolFileInfo = factory.Create(fileID, transferType, sourceHash, spoolStoragePath);
                    // The save is only queued; the new entry is visible in the dictionary right
                    // away, before the repository has it.
                    spoolRepositoryTransactionQueue.EnqueueTransaction(new SaveSpoolFileRepositoryCommand(repository, spoolFileInfo));
                    spoolFiles.Add(spoolFileInfo.FileID, spoolFileInfo);
                }

                return spoolFileInfo;
            }
        }

        public SpoolFileInfo UpdateSpoolFileCryptoState(Guid fileID, string cryptoTransformState)
        {
            lock (this.Lock)
            {
                SpoolFileInfo spoolFileInfo;
                if (!this.spoolFiles.TryGetValue(fileID, out spoolFileInfo))
                {
                    // An unknown ID enqueues nothing and returns null.
                    return null;
                }

                // Builds a replacement entry carrying the new crypto state rather than changing
                // the old one, so references to the previous instance keep the old state.
                var updatedSpoolFileInfo = this.factory.Create(spoolFileInfo.FileID, spoolFileInfo.TransferType,
                                                               spoolFileInfo.SourceHash, cryptoTransformState,
                                                               spoolFileInfo.SpoolStoragePath);

                this.spoolRepositoryTransactionQueue.EnqueueTransaction(
                    new UpdateStateSpoolRepositoryCommand(this.repository, fileID, cryptoTransformState));

                this.spoolFiles[fileID] = updatedSpoolFileInfo;

                return updatedSpoolFileInfo;
            }
        }

        public bool DeleteSpoolFile(Guid fileID)
        {
            lock (Lock)
            {
                SpoolFileInfo spoolFileInfo;
                spoolFiles.TryGetValue(fileID, out spoolFileInfo);

                if (spoolFileInfo == null)
                {
                    return false;
                }

                if (fileSystem.FileExists(spoolFileInfo.Path))
                {
                    // Attributes are reset to Normal first because a read-only attribute can make
                    // file deletion fail.
                    fileSystem.SetFileAttributes(spoolFileInfo.Path, FileAttributes.Normal);
                    fileSystem.DeleteFile(spoolFileInfo.Path, false);
                }
                // The record delete is queued even when the file was already missing from disk, so
                // the entry is still dropped.
                spoolRepositoryTransactionQueue.EnqueueTransaction(new DeleteSpoolFileRepositoryCommand(repository, fileID));
                spoolFiles.Remove(fileID);
                return true;
            }
        }

        public void DeleteObsoleteSpoolFiles()
        {
            lock (Lock)
            {
                // Keys are copied first because DeleteSpoolFile removes entries, and changing a
                // dictionary while enumerating its keys throws.
                foreach (var fileID in spoolFiles.Keys.ToArray())
                {
                    var itemDto = itemManager.FindItem(fileID);
                    // Spool files are kept while the item is unsynced or still in process; a
                    // vanished item or a synced idle one frees its spool file.
                    if (itemDto == null || (itemDto.IsSynced && !itemDto.IsInProcess))
                    {
                        DeleteSpoolFile(fileID);
                    }
                }
            }
        }




        protected override void DoStart()
        {
            // Loads entries before the tasks are added, so the cleanup task sees what was
            // persisted.
            InitializeSpoolFileList();

            // Both tasks are added to DefaultTaskGroupID, which is how DoStop finds and stops them
            // together.
            taskScheduler.AddTask(new DeleteObsoleteSpoolFilesTask(this), DefaultTaskGroupID, TimeSpan.Zero, TimeSpan.FromMinutes(10), null); ;                                  
            taskScheduler.AddTask(new ProcessRepositoryTransactionQueueTask(spoolRepositoryTransactionQueue, timeService,
                                                               DefaultSpoolRepositoryTransactionQueueMinBatchSize, TimeSpan.Zero), DefaultTaskGroupID, TimeSpan.Zero,
                                                               DefaultSpoolRepositoryTransactionQueueTaskPeriod, null);
        }

        protected override void DoStop()
        {
            taskScheduler.StopTasksByGroup(DefaultTaskGroupID);
            base.DoStop();
        }


        private void InitializeSpoolFileList()
        {
            lock (Lock)
            {
                // Dictionary.Add throws if the repository returns the same FileID twice.
                repository.GetAll(factory).ForEach(info => spoolFiles.Add(info.FileID, info));
            }
        }


        /// <summary>
        /// Runs DeleteObsoleteSpoolFiles as a scheduled task; it holds the owning manager, so the
        /// work and locking stay in SpoolManager.
        /// </summary>
        private class DeleteObsoleteSpoolFilesTask : Task
        {
            private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

            private readonly SpoolManager spoolManager;

            public DeleteObsoleteSpoolFilesTask(SpoolManager spoolManager) : base(ClassLogger)
            {
                this.spoolManager = spoolManager;
            }

            protected override void DoWork()
            {
                spoolManager.DeleteObsoleteSpoolFiles();
            }
        }
    }
}
