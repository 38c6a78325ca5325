using System;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Event args for sync schedule changed.
    /// </summary>
    public class SyncScheduleChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncScheduleChangedEventArgs"/> class.
        /// </summary>
        public SyncScheduleChangedEventArgs()
        {
        }
    }
}
