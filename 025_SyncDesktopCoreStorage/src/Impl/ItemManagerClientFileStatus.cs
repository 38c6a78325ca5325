namespace Sync.Desktop.Core.Storage.Impl
{
    internal enum ItemManagerClientFileStatus
    {
        /// <summary>
        /// A special indication for upload in progress (should be used only as a storage item while actually uploading)
        /// </summary>
        Uploading,

        // By elimination, no status indicates => PlainOldUpToDateFile
        
        /// <summary>
        /// Basically indicates that an edited file shouldn't be updated from server
        /// </summary>
        PendingUpload
    }
}
