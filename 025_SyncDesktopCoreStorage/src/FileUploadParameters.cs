using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// Sub-class of FileTransferParameters which stores information about
    /// upload operation.
    /// </summary>
    public class FileUploadParameters : FileTransferParameters
    {
        /// <summary>
        /// Initializes a new instance of the FileUploadParameters (upload from the
        /// specified <paramref name="localPath"/> to the specified <paramref name="serverPath"/>
        /// of the file with specified <paramref name="size"/> and <paramref name="hash"/>).
        /// </summary>
        /// <param name="serverPath">The server's path to upload to</param>
        /// <param name="localPath">The local path of the item that to be uploaded</param>
        /// <param name="size">Local file size</param>
        /// <param name="hash">Local file hash</param>
        /// <param name="deleteLocalFileOnError">A flag indicating whether to delete local file on download error</param>
        /// <param name="serverFileSpacePath">The server's path to the file space that the file is uploaded to</param>
        /// <param name="lastModifiedDate">The last modified date of the local file</param>
        /// <param name="lastSyncHash">The hash of the file that the user had last time (presumably) synced</param>
        /// <param name="currentCryptoState">The current crypto state for the file</param>
        public FileUploadParameters(
            ServerPath serverPath, LocalPath localPath, long size, FileHash hash, bool deleteLocalFileOnError,
            ServerPath serverFileSpacePath, DateTime lastModifiedDate, FileHash lastSyncHash, string currentCryptoState = null)
            : base(serverPath, localPath, size, hash, deleteLocalFileOnError, currentCryptoState)
        {
            Guard.NotNull(serverFileSpacePath, "serverFileSpacePath");

            this.ServerFileSpacePath = serverFileSpacePath;
            this.LastModifiedDate = lastModifiedDate;
            this.LastSyncHash = lastSyncHash;
        }

        /// <summary>
        /// Gets the server's path to the file space that this file is uploaded to.
        /// </summary>
        public ServerPath ServerFileSpacePath { get; private set; }

        /// <summary>
        /// Gets the last modified date of the local file.
        /// </summary>
        public DateTime LastModifiedDate { get; private set; }

        /// <summary>
        /// Gets the hash of the file that the user had last time (presumably) synced.
        /// </summary>
        public FileHash LastSyncHash { get; private set; }

        /// <summary>
        /// Gets target path to upload to.
        /// </summary>
        public override Path TargetPath
        {
            get { return this.ServerPath; }
        }
    }
}
