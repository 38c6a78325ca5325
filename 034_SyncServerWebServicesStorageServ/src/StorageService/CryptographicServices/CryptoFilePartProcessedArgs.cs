using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.CryptographicServices
{
    /// <summary>
    /// Defines crypto transfer state event args.
    /// </summary>
    public class CryptoFilePartProcessedArgs : FileTransferProgressEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoFilePartProcessedArgs" /> class.
        /// </summary>
        /// <param name="state">Encrypted file transfer state.</param>
        /// <param name="bytesToTransfer">The bytes to transfer.</param>
        /// <param name="bytesTransferedOverall">The bytes transfered overall.</param>
        /// <param name="bytesTransferedInCurrentBlock">The bytes transfered in current block.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="state" /> is null</exception>
        public CryptoFilePartProcessedArgs(EncryptedFileTransferState state, long bytesToTransfer, long bytesTransferedOverall, long bytesTransferedInCurrentBlock)
            : base(bytesToTransfer, bytesTransferedOverall, bytesTransferedInCurrentBlock)
        {
            Guard.NotNull(state, "state");
            CryptoState = state;
        }

        /// <summary>
        /// State version of crypto tranform. Used to resume a download.
        /// </summary>
        public EncryptedFileTransferState CryptoState { get; private set; }
    }
}
