namespace Sync.Desktop.Core.Application.Entities
{
    /// <summary>
    /// Describes how far into the remapping of the Fs to another folder the system has progressed.
    /// </summary>
    public enum RemapState
    {
        Initial,
        RemapStarted,
        MoveStarted,
        CopyStarted,
        CommitDeletionStarted,
        ItemsRemapStarted,
        ConfigurationCommitStarted,
        Cancellation
    }
}
