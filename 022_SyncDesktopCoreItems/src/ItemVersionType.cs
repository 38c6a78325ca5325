namespace Sync.Desktop.Core.Items
{
    /// <summary>
    /// Describes the types of an item version.
    /// </summary>
    public enum ItemVersionType
    {
        /// <summary>
        /// Specifies a server version.
        /// </summary>
        Server,

        /// <summary>
        /// Specifies a local version.
        /// </summary>
        Local,

        // Other names the callers use for the versions above
        ServerVersion = Server,
        Base = Server
    }

    public enum RevisionUpdateOption
    {
        UpdateRevision,
        PreserveRevision,

        // Other names the callers use
        Default = UpdateRevision,
        Required = UpdateRevision,
        IncreaseLocalRevisions = UpdateRevision,
        Optional = PreserveRevision,
        None = PreserveRevision,
        DoNotSetRevision = PreserveRevision,
        PersistLocalRevision = PreserveRevision,
        SkipHistoryEntryCreation = PreserveRevision
    }
}
