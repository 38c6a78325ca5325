/*
 * Stages of a file transfer, from not started through completion, failure or cancellation.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum FileTransferStatus
    {
        NotStarted,
        InProgress,
        Done,
        Failed,
        Canceled,
        WaitingForAvailableTransfer,
        Preparing,
        Completed
    }
}
