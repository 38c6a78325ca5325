namespace Sync.Desktop.Core.Storage
{
    public enum FileTransferStatus
    {
        /// <summary>
        /// Transfer is queued but not started.
        /// </summary>
        NotStarted,
        /// <summary>
        /// Transfer is successfully started.
        /// </summary>
        InProgress,
        /// <summary>
        /// Transfer is done successfully.
        /// </summary>
        Done,
        /// <summary>
        /// Transfer failed with error.
        /// </summary>
        Failed,
        /// <summary>
        /// Transfer is canceled.
        /// </summary>
        Canceled,
        /// <summary>
        /// Transfer waits for a free transfer slot.
        /// </summary>
        WaitingForAvailableTransfer,
        /// <summary>
        /// Transfer is being prepared.
        /// </summary>
        Preparing,
        /// <summary>
        /// Transfer is done successfully.
        /// </summary>
        Completed = Done,
    }
}
