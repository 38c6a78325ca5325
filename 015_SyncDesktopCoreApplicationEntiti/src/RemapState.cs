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
        Cancellation,
        Idle,
        Initializing,
        Moving,
        Copying,
        CommitDeletion,
        ItemsRemap,
        ConfigurationCommit,
        Cancelled = Cancellation,
        Completed = Idle,
        ChangeLocation = 17,
        FileCopy = 19,
        InternalError,
        LogoffRequested,
        MovingFilesToCurrentSyncLocation,
        MovingFilesToNewSyncLocation,
        DuplicateFiles = FileCopy
    }
}
