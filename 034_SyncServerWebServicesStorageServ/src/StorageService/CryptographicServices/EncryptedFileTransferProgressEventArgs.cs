using System;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    /// <summary>
    /// Defines encrypted file transfer progressevent args.
    /// </summary>
    public class EncryptedFileTransferProgressEventArgs : FileTransferProgressEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedFileTransferProgressEventArgs" /> class.
        /// </summary>
        /// <param name="transferID">The transfer ID.</param>
        /// <param name="state">The new state.</param>
        /// <param name="bytesToTransfer">The bytes to transfer.</param>
        /// <param name="bytesTransferedOverall">The bytes transfered overall.</param>
        /// <param name="bytesTransferedInCurrentBlock">The bytes transfered in current block.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="state" /> is null</exception>
        /// <exception cref="System.ArgumentException">Thrown if <paramref name="state" /> is empty string</exception>
        public EncryptedFileTransferProgressEventArgs(Guid transferID, string state, long bytesToTransfer, long bytesTransferedOverall, long bytesTransferedInCurrentBlock)
            : base(bytesToTransfer, bytesTransferedOverall, bytesTransferedInCurrentBlock)
        {
            Guard.NotNullOrEmpty(state, "state");
            this.NewState = state;
            this.TransferID = transferID;
        }

        /// <summary>
        /// Gets the new state.
        /// </summary>
        public string NewState { get; private set; }

        /// <summary>
        /// Gets the transfer id.
        /// </summary>
        public Guid TransferID { get; private set; }
    }
}
