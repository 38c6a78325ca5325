using System;
using System.Threading;

using Sync.Desktop.Core.Storage.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices;

namespace Sync.Desktop.Core.Storage
{
    public interface IFileTransferManager : IInternalStorageEventSource
    {
        FileTransferPerformanceCounters PerformanceCounters { get; }
        
        /// <summary>
        /// Uploads a new file. Also used for file revision updates.
        /// </summary>
        /// <param name="parameters"><see cref="FileUploadParameters"/></param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressCallback">Event handler for progress changes notification.</param>
        void UploadFile(FileUploadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> progressCallback);
        
        /// <summary>
        /// Used for file download or update.
        /// </summary>
        /// <param name="parameters">The file download parameters.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="updateSpoolCallback">The spool copy callback.</param>
        void DownloadFile(FileDownloadParameters parameters, CancellationToken cancellationToken, EventHandler<EncryptedFileTransferProgressEventArgs> updateSpoolCallback);
        
        /// <summary>
        /// Starts a new asynchronous file upload operation.
        /// </summary>
        /// <param name="parameters"><see cref="FileUploadParameters"/></param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressCallback">New progress callback.</param>
        /// <returns><see cref="FileTransferInfo"/> for the new file upload operation.</returns>
        FileTransferInfo BeginUploadFile(FileUploadParameters parameters, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback);

        /// <summary>
        /// Adds a new asynchronous file download or update to the queue.
        /// </summary>
        /// <param name="parameters"><see cref="FileDownloadParameters"/></param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns><see cref="FileTransferInfo"/> for the new file download or update operation.</returns>
        FileTransferInfo BeginDownloadFile(FileDownloadParameters parameters, CancellationToken cancellationToken, EventHandler<FileTransferProgressEventArgs> progressCallback);

        /// <summary>
        /// Finds a file transfer
        /// </summary>
        /// <param name="transferID">The transfer identifier.</param>
        /// <returns>File transfer info.</returns>
        FileTransferInfo FindFileTransfer(Guid transferID);

        /// <summary>
        /// Finds a file transfer by predicate
        /// </summary>
        /// <param name="predicate">The transfer predicate.</param>
        /// <returns>File transfer info.</returns>
        FileTransferInfo FindFileTransfer(Func<FileTransferInfo, bool> predicate);
    }
}
