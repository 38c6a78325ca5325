/*
 * Downloads a server file version into a spool file, verifies it, and then moves it over the
 * file's local path, publishing each phase as it goes. DownloadFile drives the whole sequence:
 * Initiated, Started, Downloading, Downloaded, Verifying, Verified, and finally Completed after
 * the move. SetDownloadFileState records the phase in a concurrent table and raises
 * DownloadFileStateChanged. It drops the entry once the state is Completed, Cancelled or Failed,
 * so GetDownloadFileState only sees downloads in progress. A spool transfer is begun before the
 * work and finished in a finally block. It keeps the spool file on interruption, connection loss
 * or a local change, and deletes it otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Engine.Extensions;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

namespace Sync.Desktop.Core.Engine.Impl
{
    public sealed class SyncEngineDownloadManager : ISyncEngineDownloadManager
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps a file id to its current download phase; entries exist only between the first state
        /// change and a terminal state, because SetDownloadFileState removes them on Completed,
        /// Cancelled or Failed.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DownloadFileState> fileDownloadStateDictionary = new ConcurrentDictionary<Guid, DownloadFileState>();
        private readonly IFileSystem fileSystem;
        private readonly IHasher hasher;
        private readonly IFileTransferManager fileTransferManager;
        private readonly ISpoolTransferManager spoolTransferManager;
        private readonly ISpoolManager spoolManager;

        public SyncEngineDownloadManager(IFileSystem fileSystem, IHasher hasher, IFileTransferManager fileTransferManager,
            ISpoolTransferManager spoolTransferManager, ISpoolManager spoolManager)
        {
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(hasher, "hasher");
            Guard.NotNull(fileTransferManager, "fileTransferManager");
            Guard.NotNull(spoolTransferManager, "spoolTransferManager");
            Guard.NotNull(spoolManager, "spoolManager");

            this.fileSystem = fileSystem;
            this.hasher = hasher;
            this.fileTransferManager = fileTransferManager;
            this.spoolTransferManager = spoolTransferManager;
            this.spoolManager = spoolManager;
        }

        #region Events

        public event EventHandler<DownloadFileStateChangedEventArgs> DownloadFileStateChanged;

        #endregion

        #region ISyncEngineDownloadManager methods

        /// <summary>
        /// Returns null both for a file that never started downloading and for one that already
        /// reached a terminal state, since those entries are removed as soon as they are set.
        /// </summary>
        public DownloadFileState? GetDownloadFileState(Guid fileId)
        {
            DownloadFileState fileState;
            return fileDownloadStateDictionary.TryGetValue(fileId, out fileState) ? fileState : (DownloadFileState?)null;
        }

        /// <summary>
        /// Downloads file of specified fileId. Performs following phases:
        /// - Spooling
        /// - Downloading file from the server
        /// - Verifying downloaded spooled file
        /// - Moving file from the spool directory to it''s target location
        /// </summary>
        public void DownloadFile(FileDto fileDto, CancellationToken interruptionToken, CancellationToken cancellationToken,
            Action<TransferState> progressCallback)
        {
            Guard.NotNull(fileDto, "fileDto");
            Guard.NotNull(progressCallback, "progressCallback");

            SetDownloadFileState(fileDto.ID, DownloadFileState.Initiated);
            // This check runs before the spool transfer begins and outside the try block, so a
            // FileAccessDeniedTransferException from it propagates without a spool transfer to
            // finish or a Failed state being set.
            EnsureLocalFileWritable(fileDto.PathMapping.LocalPath);

            // The returned SpoolTransfer supplies the spool file path and any saved encrypted
            // transfer state from an earlier attempt, which the download below resumes from.
            SpoolTransfer spoolTransfer = spoolTransferManager.BeginSpoolTransfer(fileDto.ID,
                FileTransferType.Download,
                fileDto.ServerVersion.Metadata.Hash,
                fileDto.PathMapping.LocalPath);

            // Starts true so the finally block deletes the spool; it is cleared by the
            // interruption registration, by a CommunicationException, or by
            // FileHasBeenChangedDuringDownloadException.
            bool shouldDeleteSpoolFile = true;

            try
            {
                SetDownloadFileState(fileDto.ID, DownloadFileState.Started);

                // If interruption is requested keep the spool file in the end.
                using (CancellationTokenRegistration tokenRegistration = interruptionToken.Register(() => shouldDeleteSpoolFile = false))
                using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(interruptionToken, cancellationToken))
                {
                    // Fires when either token is signalled; only the interruption token also
                    // clears shouldDeleteSpoolFile, so a plain cancellation still deletes the
                    // spool while an interruption keeps it for resuming.
                    CancellationToken cancelAnyCancellationToken = linkedTokenSource.Token;

                    long transferedBytesInPreviousDownload = 0;

                    FileInfo localFileInfo;
                    // An existing spool file's size becomes the resume offset; for example, a
                    // 10,000-byte server file with a 4,000-byte spool starts at offset 4,000 and
                    // the first progress report shows 0 of 6,000 bytes. Without a spool file an
                    // empty one is created and the offset stays 0.
                    if (fileSystem.TryGetFileInfo(spoolTransfer.SpoolFilePath, out localFileInfo))
                        transferedBytesInPreviousDownload = localFileInfo.Size;
                    else
                        fileSystem.TouchFile(spoolTransfer.SpoolFilePath);

                    TransferState transferState = new TransferState(0, fileDto.ServerVersion.Metadata.Size - transferedBytesInPreviousDownload);
                    progressCallback(transferState);

                    SetDownloadFileState(fileDto.ID, DownloadFileState.Downloading);

                    // Download file to spool path.
                    try
                    {
                        fileTransferManager.DownloadFile(new FileDownloadParameters(
                            fileDto.PathMapping.ServerPath,
                            spoolTransfer.SpoolFilePath,
                            fileDto.ServerVersion.Metadata.Size,
                            fileDto.ServerVersion.Metadata.Hash,
                            false,
                            transferedBytesInPreviousDownload,
                            spoolTransfer.SpoolFileInfo.EncryptedFileTransferState),
                            cancelAnyCancellationToken,
                            (object sender, EncryptedFileTransferProgressEventArgs args) =>
                            {
                                // Replaces the captured transferState so the later progress
                                // callbacks after download and verification report the last known
                                // progress, and hands it to the spool transfer so a later attempt
                                // can continue from it.
                                transferState = new TransferState(args.BytesTransferedOverall, args.BytesToTransfer, newState: args.NewState);
                                spoolTransfer.UpdateTransferState(transferState);
                                // Re-sets Downloading on every progress event, which raises
                                // DownloadFileStateChanged once per event.
                                SetDownloadFileState(fileDto.ID, DownloadFileState.Downloading);

                                progressCallback(transferState);
                            });
                    }
                    catch (CommunicationException)
                    {
                        // CommunicationException indicates that there is no internet connection, so we should leave the spool untouched
                        // so that we can use it target server version changes.
                        shouldDeleteSpoolFile = false;
                        // Rethrown to the outer catch, which marks the download Failed; the
                        // finally block then keeps the spool because the flag was cleared.
                        throw;
                    }

                    // Checks again once the transfer call has returned, so a cancellation
                    // signalled then ends in Cancelled rather than going on to verification.
                    cancelAnyCancellationToken.ThrowIfCancellationRequested();
                    SetDownloadFileState(fileDto.ID, DownloadFileState.Downloaded);
                    progressCallback(transferState);

                    try
                    {
                        // Ensure spool file hash is the same as server version.
                        try
                        {
                            // Gives the spool file the server version's last-modified date before
                            // it is hashed and moved; an IO or access error here is wrapped the
                            // same way as a hashing failure.
                            fileSystem.SetFileLastModifiedDate(spoolTransfer.SpoolFilePath, fileDto.ServerVersion.Metadata.LastModifiedDate);

                            SetDownloadFileState(fileDto.ID, DownloadFileState.Verifying);
                            EnsureSpoolFileHashMatchWithServerVersion(fileDto, spoolTransfer.SpoolFilePath, cancelAnyCancellationToken);
                        }
                        catch (System.IO.IOException ex)
                        {
                            // IO and access errors are not caught by the FileHashMismatch or
                            // FileHasBeenChanged handlers, so unless interruption was requested
                            // the spool is deleted and the state becomes Failed.
                            throw new FileHashCannotBeCalculatedTransferException("Cannot access spool file", ex);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            throw new FileHashCannotBeCalculatedTransferException("Cannot access spool file", ex);
                        }
                        cancelAnyCancellationToken.ThrowIfCancellationRequested();
                        SetDownloadFileState(fileDto.ID, DownloadFileState.Verified);
                        progressCallback(transferState);

                        // Ensure that this transfer should be continued
                        EnsureTargetLocalFolderExists(fileDto);
                        EnsureLocalFileNotChanged(fileDto);
                    }
                    catch (FileHashMismatchTransferException)
                    {
                        // The flag is left unchanged here, so a spool with the wrong content is
                        // deleted in the finally block unless interruption was requested.
                        Logger.Debug("Spool hash does not match the expected value.");
                        throw;
                    }
                    catch (FileHasBeenChangedDuringDownloadException)
                    {
                        // Local file has been changed, so we don't want to delete spool. It could be used during download of another version.
                        shouldDeleteSpoolFile = false;
                        throw;
                    }

                    // Move spooled file to target location.
                    ReplaceLocalFileWithSpoolFile(spoolTransfer.SpoolFilePath, fileDto.PathMapping.LocalPath);

                    // Completed is terminal, so SetDownloadFileState notifies listeners and then
                    // removes the file's entry.
                    SetDownloadFileState(fileDto.ID, DownloadFileState.Completed);
                }
            }
            catch (OperationCanceledException ex)
            {
                // Either token can cause this, including the linked token's checks and hashing;
                // the spool is kept only if the interruption token was signalled.
                Logger.Debug(ex, "Download operation has been cancelled");

                // Currently operation cancelled means pause on purpose - we don't want to mark it as error.
                SetDownloadFileState(fileDto.ID, DownloadFileState.Cancelled);
                throw;
            }
            catch (Exception)
            {
                // Every other exception, including the wrapped transfer exceptions and
                // CommunicationException, ends in Failed before being rethrown.
                SetDownloadFileState(fileDto.ID, DownloadFileState.Failed);
                throw;
            }
            finally
            {
                // Release spool file.
                spoolTransferManager.FinishSpoolTransfer(spoolTransfer, shouldDeleteSpoolFile);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The state is stored before listeners are notified, so a handler calling
        /// GetDownloadFileState sees it. The removal sits in a finally block, so a terminal state
        /// is dropped even if a handler throws, and that handler exception still reaches the
        /// caller.
        /// </summary>
        private void SetDownloadFileState(Guid fileId, DownloadFileState downloadFileState)
        {
            fileDownloadStateDictionary.AddOrUpdate(fileId, downloadFileState, (id, state) => downloadFileState);

            try
            {
                if (DownloadFileStateChanged != null)
                    DownloadFileStateChanged(this, new DownloadFileStateChangedEventArgs(fileId, downloadFileState));
            }
            finally
            {
                if (downloadFileState.IsOneOf(DownloadFileState.Completed, DownloadFileState.Cancelled, DownloadFileState.Failed))
                {
                    DownloadFileState removedState;
                    fileDownloadStateDictionary.TryRemove(fileId, out removedState);
                }
            }
        }

        /// <summary>
        /// A missing local file passes, because the move creates it. An existing one has its
        /// attributes reset to Normal, clearing read-only, and must then be readable and writable.
        /// A missing directory or denied access becomes FileAccessDeniedTransferException.
        /// </summary>
        private void EnsureLocalFileWritable(LocalPath localPath)
        {
            // Set read-only attribute to false, otherwise downloading will fail.
            try
            {
                if (fileSystem.FileExists(localPath))
                {
                    fileSystem.SetFileAttributes(localPath, System.IO.FileAttributes.Normal);
                    if (!fileSystem.CanReadWriteFile(localPath))
                    {
                        throw new FileAccessDeniedTransferException(
                            string.Format("Access to file '{0}' is denied.", localPath));
                    }
                }
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                throw new FileAccessDeniedTransferException(
                    string.Format("Access to file '{0}' is denied.", localPath), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new FileAccessDeniedTransferException(
                    string.Format("Access to file '{0}' is denied.", localPath), ex);
            }
        }

        /// <summary>
        /// Hashes the spool file with the injected hasher, honouring cancellation, and compares it
        /// with the server version's hash. The mismatch exception carries both values.
        /// </summary>
        private void EnsureSpoolFileHashMatchWithServerVersion(FileDto fileDto, LocalPath spoolFilePath, CancellationToken cancellationToken)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Starting spool file hash check for item {0}", fileDto.ID);

            FileHash expectedFileHash = fileDto.ServerVersion.Metadata.Hash;
            FileHash spoolFileHash = fileSystem.CalculateFileHash(spoolFilePath, this.hasher, cancellationToken);

            if (spoolFileHash != expectedFileHash)
            {
                throw new FileHashMismatchTransferException(
                    string.Format("Spool file hash differs from source version hash. Expected '{0}' , got '{1}'",
                        expectedFileHash, spoolFileHash)
                        );
            }
        }

        private void EnsureLocalFileNotChanged(FileDto fileDto)
        {
            LocalPath currentFilePath = fileDto.PathMapping.LocalPath;
            FileInfo currentFileInfo = fileSystem.GetFileInfo(currentFilePath);

            // A null FileInfo means nothing exists at the local path, so there is no local change
            // to protect and the download may proceed.
            if (currentFileInfo == null)
            {
                return;
            }

            // Builds metadata from the file on disk and compares it with the local version
            // recorded for this item in DataVersion mode. Any difference, or a recorded Tombstone
            // while a file now exists, aborts the download and keeps the spool.
            FileMetadata currentMetadata = MetadataBuilder.BuildFileMetadata(currentFileInfo, null, 0, null);
            if (fileDto.LocalVersion.State == ItemVersionState.Tombstone ||
                !fileDto.LocalVersion.Metadata.Equals(currentMetadata, FileMetadataCompareMode.DataVersion))
            {
                Logger.Debug("Local file version has changed during download. Current metadata on disk: {0}. Canceling download.", currentMetadata);
                throw new FileHasBeenChangedDuringDownloadException("Local file version has changed during download");
            }
        }

        private void EnsureTargetLocalFolderExists(FileDto fileDto)
        {
            LocalPath destinationFilePath = fileDto.PathMapping.LocalPath;

            // These exceptions are not caught by the inner handlers, so they end in Failed and the
            // spool is deleted unless interruption was requested.
            if (destinationFilePath == null)
                throw new SyncEngineException("Item is not mapped to local path");

            if (!fileSystem.FolderExists(destinationFilePath.Parent))
                throw new TargetFolderDoesNotExistTransferException("Target folder for downloading file no longer exists locally, file download will be cancelled.");
        }

        private void ReplaceLocalFileWithSpoolFile(LocalPath sourceFilePath, LocalPath targetFilePath)
        {
            // Both the existing target and the spool file get Normal attributes, so a read-only
            // flag cannot block the overwriting move.
            if (fileSystem.FileExists(targetFilePath))
                fileSystem.SetFileAttributes(targetFilePath, System.IO.FileAttributes.Normal);

            fileSystem.SetFileAttributes(sourceFilePath, System.IO.FileAttributes.Normal);
            fileSystem.MoveFile(sourceFilePath, targetFilePath, overwrite: true);

            // In some cases file can be downloaded outside folder with inherited permissions (e.g. when target folder has been deleted during transfer).
            // This method guarantees that permissions set will get reset to folder on parent folder.
            fileSystem.CopyDiscretionaryAccessControlListFromParentFolder(targetFilePath);
        }

        #endregion
    }
}
