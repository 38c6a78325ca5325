using System;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    /// <summary>
    /// Args for FileTransferProgress.
    /// </summary>
    public abstract class FileTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferProgressEventArgs"/> class.
        /// </summary>
        /// <param name="bytesToTransfer">The bytes to transfer.</param>
        /// <param name="bytesTransferedOverall">The bytes transfered overall.</param>
        /// <param name="bytesTransferedInCurrentBlock">The bytes transfered in current block.</param>
        protected FileTransferProgressEventArgs(long bytesToTransfer, long bytesTransferedOverall, long bytesTransferedInCurrentBlock)
        {
            Guard.Requires(bytesToTransfer >= 0, "bytesToTransfer");
            Guard.Requires(bytesTransferedOverall >= 0, "bytesTransferedOverall");
            Guard.Requires(bytesTransferedInCurrentBlock >= 0, "bytesTransferedInCurrentBlock");
            Guard.Assert(bytesToTransfer >= bytesTransferedOverall, "bytesToTransfer >= bytesTransferedOverall");
            Guard.Assert(bytesToTransfer >= bytesTransferedInCurrentBlock, "bytesToTransfer >= bytesTransferedInCurrentBlock");

            this.BytesToTransfer = bytesToTransfer;
            this.BytesTransferedOverall = bytesTransferedOverall;
            this.BytesTransferedInCurrentBlock = bytesTransferedInCurrentBlock;
        }

        /// <summary>
        /// Gets the bytes to be transferred.
        /// </summary>
        public long BytesToTransfer { get; private set; }

        /// <summary>
        /// Gets the commulative transfer bytes.
        /// </summary>
        public long BytesTransferedOverall { get; private set; }

        /// <summary>
        /// Gets the transfer bytes from current block transfers.
        /// </summary>
        public long BytesTransferedInCurrentBlock { get; private set; }
    }
}
