using System;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// Contains information about file transfer progress.
    /// </summary>
    public class FileTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initilalizes a new instance of the FileTransferProgressEventArgs class with the specified
        /// <paramref name="transferID"/>, <paramref name="bytesToTransfer"/>, and
        /// <paramref name="bytesToTransferOverall"/>.
        /// </summary>
        /// <param name="transferID">File transfer ID</param>
        /// <param name="bytesToTransfer">Number of bytes to transfer</param>
        /// <param name="bytesToTransferOverall">Number of transferred bytes (overall)</param>
        public FileTransferProgressEventArgs(Guid transferID, long bytesToTransfer, long bytesToTransferOverall)
        {
            this.TransferID = transferID;
            this.BytesToTransfer = bytesToTransfer;
            this.BytesToTransferOverall = bytesToTransferOverall;
        }

        /// <summary>
        /// Gets the file transfer ID.
        /// </summary>
        public Guid TransferID { get; private set; }

        /// <summary>
        /// Gets the number of bytes to transfer.
        /// </summary>
        public long BytesToTransfer { get; private set; }

        /// <summary>
        /// Gets the total number of bytes to transfer.
        /// </summary>
        public long BytesToTransferOverall { get; private set; }
    }
}
