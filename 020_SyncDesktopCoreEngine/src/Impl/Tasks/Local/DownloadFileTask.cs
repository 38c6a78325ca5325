using System;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using NLog;
using Sync.Desktop.Core.Items.Extensions;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
    /// <summary>
    ///     This task is in charge of downloading the file from the server to a temporal spool location
    /// </summary>
    public sealed class DownloadFileTask : FileTransferTask, ILocalItemTask
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystem fileSystem;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;
        private readonly ISyncEngineDownloadManager syncEngineDownloadManager;

        /// <summary>
        /// Creates Instance of File download task.
        /// </summary>
        /// <param name="file">The file which is to be downloaded.</param>
        /// <param name="itemState">The state of the item, which is to be downloaded.</param>
        /// <param name="itemManager">The item manager.</param>
        /// <param name="fileTransferHistoryManager">The file transfer history manager.</param>
        /// <param name="syncEngineDownloadManager">DI object for sync engine download to use.</param>
        /// <param name="fileSystem">The file system.</param>
        public DownloadFileTask(FileDto file,
            ItemState itemState,
            IItemManager itemManager,
            IFileTransferHistoryManager fileTransferHistoryManager,
            ISyncEngineDownloadManager syncEngineDownloadManager,
            IFileSystem fileSystem,
            ISyncIssuesTrackingService syncIssuesTrackingService)
            : base(ClassLogger, file, itemState, itemManager, fileTransferHistoryManager)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(syncIssuesTrackingService, "syncIssuesTrackingService");
            Guard.NotNull(syncEngineDownloadManager, "syncEngineDownloadManager");

            this.syncEngineDownloadManager = syncEngineDownloadManager;
            this.fileSystem = fileSystem;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }

        /// <summary>
        ///     Gets the type of file transfer
        /// </summary>
        public override FileTransferType FileTransferType
        {
            get { return FileTransferType.Download; }
        }

        /// <summary>
        ///     The hash value of the file as found on the server.
        /// </summary>
        public FileHash ExpectedHashOnSuccessfulCompletion { get; private set; }

        public ActivityCompletionTime ActivityCompletionTime { get { return ActivityCompletionTime.AfterIndexing; } }

        /// <summary>
        /// Indexing request to be executed once download has compleated, so sync engine can update item with newly downloaded local item.
        /// </summary>
        public LocalIndexingRequest IndexingRequest { get; private set; }

        /// <summary>
        ///     Processes the task
        /// </summary>
        protected override void ProcessItem()
        {
            var fileDtoToDownload = ItemToProcess;

            ExpectedHashOnSuccessfulCompletion = fileDtoToDownload.ServerVersion.Metadata.Hash;

            FileMetadata downloadedFileMetadata;
            try
            {
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource())
                using (var interruptionTokenSource = new CancellationTokenSource())
                using (CancellationToken.Register(() =>
                {
                    if (AreConditionsSatisfied())
                        interruptionTokenSource.Cancel();
                    else
                        cancellationTokenSource.Cancel();
                }))
                {
                    syncEngineDownloadManager.DownloadFile(fileDtoToDownload, interruptionTokenSource.Token, cancellationTokenSource.Token,
                        downloadState =>
                        {
                            SetTransferState(downloadState);

                            if (downloadState.TransferredBytes < downloadState.TotalBytes && !AreConditionsSatisfied())
                            {
                                cancellationTokenSource.Cancel();
                            }
                        });
                }
            }
            catch (FileHasBeenChangedDuringDownloadException transferException)
            {
                IndexingRequest = new LocalIndexingRequest(key: fileDtoToDownload.GetLocalKey(), indexItemAction: null);
                throw new OperationCanceledException("File has been changed during download", transferException);
            }
            catch (TargetFolderDoesNotExistTransferException transferException)
            {
                throw new OperationCanceledException("Parent folder not found", transferException);
            }
            catch (FileHashCannotBeCalculatedTransferException)
            {
                syncIssuesTrackingService.ReportSyncIssue(
                    SyncIssueTypes.LocalErrorFileHashCannotBeCalculated,
                    new AffectedItemInfo(fileDtoToDownload.PathMapping.LocalPath, fileDtoToDownload.PathMapping.ServerPath));

                throw;
            }
            catch (FileHashMismatchTransferException)
            {
                Logger.Debug("Spool hash does not match the expected value.");
                throw;
            }
            catch (FileAccessDeniedTransferException)
            {
                syncIssuesTrackingService.ReportSyncIssue(
                    SyncIssueTypes.LocalErrorFileAccessDenied,
                    new AffectedItemInfo(fileDtoToDownload.PathMapping.LocalPath, fileDtoToDownload.PathMapping.ServerPath));

                throw;
            }

            FileInfo localFileInfo = fileSystem.GetFileInfo(fileDtoToDownload.PathMapping.LocalPath);
            if (localFileInfo == null)
            {
                throw new SyncEngineException("Cannot find file.");
            }

            downloadedFileMetadata = MetadataBuilder.BuildFileMetadata(localFileInfo, fileDtoToDownload.ServerVersion.Metadata.Hash);
            IndexingRequest = new LocalFileMetadataUpdateRequest(path: fileDtoToDownload.PathMapping.LocalPath, newFileMetadata: downloadedFileMetadata); // we can directly update file metadata as we have all necessary data

            FileTransferHistoryManager.AddItem(new FileTransferHistoryItem(fileDtoToDownload.PathMapping, FileTransferType.Download));
        }

        protected override bool AreConditionsSatisfied()
        {
            var currentItem = ItemManager.GetItemIfMatches<IFile>(ItemID, ItemState) as FileDto;

            return currentItem != null // item is present in items
                   && currentItem.ServerVersion == ItemToProcess.ServerVersion // and server required by sync engine is present
                   && (currentItem.LocalVersion == ItemToProcess.LocalVersion // and local version is matching
                       || currentItem.LocalVersion.State == ItemVersionState.Delete); // or local item is marked as deleted - doesn't matter that local hashes don't match. Will get resolved by Item Indexer
        }
    }
}
