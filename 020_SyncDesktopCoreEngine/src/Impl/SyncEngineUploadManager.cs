/*
 * Uploads a local file by first copying it into a spool file, then checking the copy's hash
 * against the local version's recorded hash, and then sending the spool file to the server.
 * UploadFile drives these steps. CopyFileToSpool reports either success or an UploadFileError
 * issue to the sync-issue tracking service. As with downloads, a spool transfer is begun up front
 * and finished in a finally block, and the spool file is kept when the interruption token fires or
 * a CommunicationException occurs. Progress reaches the caller only through the callback; no
 * per-file state is kept.
 */
using System;
using System.ServiceModel;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Engine.Extensions;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

namespace Sync.Desktop.Core.Engine.Impl
{
    public sealed class SyncEngineUploadManager : ISyncEngineUploadManager
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystem fileSystem;
        private readonly IHasher hasher;

        private readonly IFileTransferManager fileTransferManager;
        private readonly ISpoolTransferManager spoolTransferManager;
        private readonly ISyncIssuesTrackingService syncIssuesTrackingService;

        public SyncEngineUploadManager(IFileSystem fileSystem, IHasher hasher, IFileTransferManager fileTransferManager,
            ISpoolTransferManager spoolTransferManager, ISyncIssuesTrackingService syncIssuesTrackingService)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(hasher, "hasher");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(spoolTransferManager, "spoolTransferManager");

            this.fileSystem = fileSystem;
            this.hasher = hasher;
            this.fileTransferManager = fileTransferManager;
            this.spoolTransferManager = spoolTransferManager;
            this.syncIssuesTrackingService = syncIssuesTrackingService;
        }
        
        /// <summary>
        /// Uploads file of specified fileId. Behavior goes as follows:
        /// 1. Copy file to spool
        /// 2. Verify spool file is the same as the target
        /// 3. Upload spool file to the server
        /// </summary>
        public void UploadFile(FileDto fileDto, CancellationToken interruptionToken, CancellationToken cancellationToken, Action<TransferState> progressCallback)
        {
            Guard.NotNull(fileDto, "fileDto");
            Guard.NotNull(progressCallback, "progressCallback");

            // The spool transfer is keyed by the local version's hash, so its file path and saved
            // encrypted transfer state belong to the version being uploaded.
            SpoolTransfer spoolTransfer = spoolTransferManager.BeginSpoolTransfer(fileDto.ID, FileTransferType.Upload,
                fileDto.LocalVersion.Metadata.Hash,
                fileDto.PathMapping.LocalPath);

            // Starts true so the finally block deletes the spool; it is cleared only by the
            // interruption registration or a CommunicationException.
            bool shouldDeleteSpoolFile = true;

            try
            {
                using (CancellationTokenRegistration tokenRegistration = interruptionToken.Register(() => shouldDeleteSpoolFile = false))
                using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(interruptionToken, cancellationToken))
                {
                    // Fires when either token is signalled; only the interruption token also keeps
                    // the spool file through the registration above.
                    CancellationToken cancelAnyCancellationToken = linkedTokenSource.Token;

                    // A spool file left by an earlier attempt is reused without recopying, so a
                    // resumed upload sends that earlier snapshot and its saved transfer state.
                    CopyFileToSpool(fileDto, spoolTransfer.SpoolFilePath);

                    // The total starts as the local version's full size, together with the spool's
                    // saved encrypted transfer state.
                    TransferState transferState = new TransferState(0, fileDto.LocalVersion.Metadata.Size, newState: spoolTransfer.SpoolFileInfo.EncryptedFileTransferState);

                    cancelAnyCancellationToken.ThrowIfCancellationRequested();
                    progressCallback(transferState);

                    // Ensure spool file hash is the same as local version.
                    EnsureSpoolFileHashMatchWithLocalVersion(fileDto, spoolTransfer.SpoolFilePath, cancelAnyCancellationToken);
                    cancelAnyCancellationToken.ThrowIfCancellationRequested();
                    progressCallback(transferState);

                    // Upload file.
                    fileTransferManager.UploadFile(new FileUploadParameters(
                        fileDto.PathMapping.ServerPath,
                        spoolTransfer.SpoolFilePath,
                        fileDto.LocalVersion.Metadata.Size,
                        fileDto.LocalVersion.Metadata.Hash,
                        false,

                        fileDto.ServerFileSpacePath,
                        fileDto.LocalVersion.Metadata.LastModifiedDate,

                        fileDto.ServerVersion.State == ItemVersionState.Existing ? fileDto.LastSyncedVersionHash : null,
                        
                        spoolTransfer.SpoolFileInfo.EncryptedFileTransferState),
                        cancelAnyCancellationToken,
                        (object sender, EncryptedFileTransferProgressEventArgs args) =>
                        {
                            // Each event is handed to the spool transfer so a later attempt can
                            // continue from it, then forwarded to the caller.
                            TransferState newTransferState = new TransferState(args.BytesTransferedOverall, args.BytesToTransfer, newState: args.NewState);
                            spoolTransfer.UpdateTransferState(newTransferState);

                            progressCallback(newTransferState);
                        });
                }
            }
            catch (CommunicationException)
            {
                // CommunicationException indicates that there is no internet connection, so we should leave the spool untouched
                // so that we can use it target server version changes.
                shouldDeleteSpoolFile = false;
                // Only CommunicationException is caught; hash mismatches, cancellation and other
                // errors pass straight through with the flag unchanged, so their spool is deleted
                // unless interruption was requested.
                throw;
            }
            finally
            {
                // Release spool file.
                spoolTransferManager.FinishSpoolTransfer(spoolTransfer, shouldDeleteSpoolFile);
            }
        }

        #region Private methods

        /// <summary>
        /// Copies only when no spool file exists yet, then unlocks the copy. Success is reported
        /// even when the copy was skipped. A missing source becomes FileNotFoundTransferException
        /// without reporting an issue. A missing directory or denied access reports an
        /// UploadFileError issue and then throws FileAccessDeniedTransferException naming the spool
        /// path.
        /// </summary>
        private void CopyFileToSpool(FileDto fileDto, LocalPath spoolFilePath)
        {
            try
            {
                // Copy file from original location to spool if not copied
                if (!fileSystem.FileExists(spoolFilePath))
                {
                    fileSystem.CopyFile(fileDto.PathMapping.LocalPath, spoolFilePath, overwrite: true);
                    fileSystem.UnlockFile(spoolFilePath);
                }

                syncIssuesTrackingService.ReportSuccesOnSyncOperation(new SyncOperationSuccessInfo(
                                new AffectedItemInfo(fileDto.PathMapping.LocalPath, fileDto.PathMapping.ServerPath),
                                SyncIssueTypes.UploadFileError)
                    );
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new FileNotFoundTransferException(
                    string.Format("Source file '{0}' not found.", fileDto.PathMapping.LocalPath), ex);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                syncIssuesTrackingService.ReportSyncIssue(SyncIssueTypes.UploadFileError, new AffectedItemInfo(fileDto.PathMapping.LocalPath, fileDto.PathMapping.ServerPath));
                throw new FileAccessDeniedTransferException(
                    string.Format("Access to file '{0}' is denied.", spoolFilePath), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                syncIssuesTrackingService.ReportSyncIssue(SyncIssueTypes.UploadFileError, new AffectedItemInfo(fileDto.PathMapping.LocalPath, fileDto.PathMapping.ServerPath));
                throw new FileAccessDeniedTransferException(
                    string.Format("Access to file '{0}' is denied.", spoolFilePath), ex);
            }
        }

        /// <summary>
        /// Hashes the spool file with the injected hasher, honouring cancellation, and compares it
        /// with the hash recorded for the local version. A difference throws
        /// FileHashMismatchTransferException carrying both values.
        /// </summary>
        private void EnsureSpoolFileHashMatchWithLocalVersion(FileDto fileDto, LocalPath spoolFilePath, CancellationToken cancellationToken)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Starting spool file hash check for item {0}", fileDto.ID);

            FileHash expectedFileHash = fileDto.LocalVersion.Metadata.Hash;
            FileHash spoolFileHash = fileSystem.CalculateFileHash(spoolFilePath, this.hasher, cancellationToken);

            if (spoolFileHash != expectedFileHash)
            {
                throw new FileHashMismatchTransferException(
                    string.Format("Spool file hash differs from source version hash. Expected '{0}' , got '{1}'",
                        expectedFileHash, spoolFileHash)
                        );
            }
        }

        #endregion
    }
}
