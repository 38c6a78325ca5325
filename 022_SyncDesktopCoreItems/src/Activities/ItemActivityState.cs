namespace Sync.Desktop.Core.Items.Activities
{
    /// <summary>
    /// Specifies states of the item activity (denoting the start and end of the activity).
    /// </summary>
    public enum ItemActivityState
    {
        /// <summary>
        /// The activity is running.
        /// </summary>
        Running,

        /// <summary>
        /// The activity has completed sucessfully.
        /// </summary>
        Completed,

        /// <summary>
        /// The activity has failed.
        /// </summary>
        Failed,

        /// <summary>
        /// The activity has been cancelled (by the user or the system).
        /// </summary>
        Cancelled,

        // Other name the callers use
        Error = Failed
    }
}
