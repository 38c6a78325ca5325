/*
 * Uploads a file's local version through the upload manager and records progress. When the task is
 * cancelled, it picks either interruption or cancellation depending on whether the item still
 * matches. ProcessItem records the expected hash, registers a callback on the task token and runs
 * the upload with two tokens. The progress callback also cancels when conditions stop holding
 * mid-transfer. Two transfer failures set IndexingRequest before rethrowing; a completed upload
 * adds a history entry. AreConditionsSatisfied reloads the item and compares both versions with
 * those the task started with.
 */
using System;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
    public sealed class UploadFileTask : FileTransferTask, ILocalItemTask
    {
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
        private readonly ILocalIndexingRequestQueue localIndexingRequestQueue;
        private readonly ISyncEngineUploadManager syncEngineUploadManager;

        public UploadFileTask(FileDto file, ItemState itemState, IItemManager itemManager,
            IFileTransferHistoryManager fileTransferHistoryManager, ISyncEngineUploadManager syncEngineUploadManager,
            ILocalIndexingRequestQueue localIndexingRequestQueue)
            : base(ClassLogger, file, itemState, itemManager, fileTransferHistoryManager)
        {
            Guard.NotNull(syncEngineUploadManager, "syncEngineUploadManager");
            Guard.NotNull(localIndexingRequestQueue, "localIndexingRequestQueue");

            this.syncEngineUploadManager = syncEngineUploadManager;
            this.localIndexingRequestQueue = localIndexingRequestQueue;
        }

        public override FileTransferType FileTransferType
        {
            get
            {
                return FileTransferType.Upload;
            }
        }

        /// <summary>
        /// Set from the local metadata hash at the start of processing, before any bytes are sent.
        /// </summary>
        public FileHash ExpectedHashOnSuccessfulCompletion { get; private set; }

        #region ILocalItemTask Implementation

        public ActivityCompletionTime ActivityCompletionTime
        {
            get
            {
                return ActivityCompletionTime.AfterIndexing;
            }
        }

        /// <summary>
        /// Stays null unless one of the two caught transfer exceptions occurs.
        /// </summary>
        public LocalIndexingRequest IndexingRequest { get; private set; }

        #endregion

        protected override LogLevel GetExceptionLogLevel(Exception e)
        {
            // Storage locking errors and missing files are logged as warnings; everything else
            // keeps the base level.
            if (e is StorageServiceException)
            {
                var exception = (StorageServiceException)e;
                if (exception.ErrorCode == StorageServiceErrorCode.LockingError)
                {
                    return LogLevel.Warn;
                }
            }
            if (e is System.IO.FileNotFoundException)
            {
                return LogLevel.Warn;
            }

            return base.GetExceptionLogLevel(e);
        }

        protected override void ProcessItem()
        {
            FileDto file = this.ItemToProcess;

            this.ExpectedHashOnSuccessfulCompletion = file.LocalVersion.Metadata.Hash;

            try
            {
                // Both sources and the registration are disposed when the using block ends,
                // detaching the callback after the upload returns or throws.
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource())
                using (CancellationTokenSource interruptionTokenSource = new CancellationTokenSource())
                using (this.CancellationToken.Register(() =>
                {
                    // Example: task cancelled while the stored file still matches, so the upload
                    // is interrupted; cancelled after its local version changed, so it is
                    // cancelled.
                    if (this.AreConditionsSatisfied())
                    {
                        interruptionTokenSource.Cancel();
                    }
                    else
                    {
                        cancellationTokenSource.Cancel();
                    }
                }))
                {
                    // The interruption token is passed as the first, immediate token and the
                    // cancellation token as the second.
                    CancellationToken immediatelyCancellationToken = interruptionTokenSource.Token;
                    CancellationToken cancellationToken = cancellationTokenSource.Token;

                    this.syncEngineUploadManager.UploadFile(file, immediatelyCancellationToken, cancellationToken, (uploadState =>
                    {
                        this.SetTransferState(uploadState);

                        // Only while bytes remain: at 400 of 1000 bytes a changed item cancels the
                        // upload, but at 1000 of 1000 it no longer does.
                        if (uploadState.TransferredBytes < uploadState.TotalBytes && !this.AreConditionsSatisfied())
                        {
                            cancellationTokenSource.Cancel();
                        }
                    }));
                }
            }
            catch (FileNotFoundTransferException)
            {
                // Missing file: requests re-indexing of the file's local key, then rethrows so the
                // task still fails.
                this.Logger.Debug("File '{0}' not found. Re-indexing will be scheduled.", file.PathMapping.LocalPath);
                this.IndexingRequest = new LocalIndexingRequest(file.GetLocalKey());
                throw;
            }
            catch (FileHashMismatchTransferException)
            {
                this.Logger.Debug("Spool hash does not match the expected value. File re-indexing will be scheduled.");
                // Hash mismatch: requests a metadata flush for the local path instead of a plain
                // re-index.
                this.IndexingRequest = new LocalFileFlushMetaDataRequest(file.PathMapping.LocalPath);
                throw;
            }

            // Reached only when UploadFile returns without throwing.
            this.FileTransferHistoryManager.AddItem(new FileTransferHistoryItem(file.PathMapping, FileTransferType.Upload));
        }

        protected override bool AreConditionsSatisfied()
        {
            // Null when nothing matches the ID and state or the match is not a FileDto, which
            // makes the conditions false.
            FileDto file = this.ItemManager.GetItemIfMatches<IFile>(this.ItemID, this.ItemState) as FileDto;

            // Compares with ==, so the result follows whatever equality the version types define.
            return file != null
            && file.ServerVersion == this.ItemToProcess.ServerVersion
            && file.LocalVersion == this.ItemToProcess.LocalVersion;
        }
    }
}
