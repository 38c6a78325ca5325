using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// Event args for events on various significant "things" or actions related to files stored in the
    /// system (i.e., in local or cloud storage)
    /// </summary>
    public class InternalStorageEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the InternalStorageEventArgs class.
        /// </summary>
        /// <param name="storageEvent">The storage event</param>
        /// <param name="fileSpacePath">The storage event's relevant file space path</param>
        public InternalStorageEventArgs(ServerFileSpaceEvent storageEvent, ServerPath fileSpacePath)
        {
            Guard.NotNull(storageEvent, "storageEvent");
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            this.StorageEvent = storageEvent;
            this.FileSpacePath = fileSpacePath;
        }

        /// <summary>
        /// Gets the storage event.
        /// </summary>
        public ServerFileSpaceEvent StorageEvent
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the storage event's relevant file space path.
        /// </summary>
        public ServerPath FileSpacePath
        {
            get;
            private set;
        }
    }
}
