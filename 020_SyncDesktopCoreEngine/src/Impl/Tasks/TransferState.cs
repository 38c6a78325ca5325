namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
    /// <summary>
    /// Defines the transfer state of an item transfer.
    /// </summary>
    public struct TransferState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferState"/> structure.
        /// </summary>
        /// <param name="transferredBytes">Number of transferred bytes.</param>
        /// <param name="totalBytes">Total bytes for transfer.</param>
        /// <param name="newState">State of crypto transform.</param>
        public TransferState(long transferredBytes, long? totalBytes, string newState = null)
            : this()
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
            CryptoTransformState = newState;
        }

        /// <summary>
        /// Gets the number of transferred bytes.
        /// </summary>
        public long TransferredBytes { get; private set; }

        /// <summary>
        /// Gets the total bytes for transfer.
        /// </summary>
        public long? TotalBytes { get; private set; }

        /// <summary>
        /// Gets the state of crypto transform.
        /// </summary>
        public string CryptoTransformState { get; private set; }
    }
}
