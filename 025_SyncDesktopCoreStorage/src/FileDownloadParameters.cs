using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// Sub-class of FileTransferParameters which stores information about
    /// download operation.
    /// </summary>
    public class FileDownloadParameters : FileTransferParameters
    {
        /// <summary>
        /// Initializes a new instance of the FileDownloadParameters class (download from the
        /// specified <paramref name="serverPath"/> to the specified <paramref name="localPath"/>
        /// of the file with specified <paramref name="size"/> and <paramref name="hash"/>).
        /// </summary>
        /// <param name="serverPath">The server's path of the item to download</param>
        /// <param name="localPath">The local path to download to</param>
        /// <param name="size">Local file size</param>
        /// <param name="hash">Local file hash</param>
        /// <param name="deleteLocalFileOnError">A flag indicating whether to delete local file on download error</param>
        /// <param name="position">The position in the file to download rom</param>
        /// <param name="cryptoState">The crypto state for file.</param>
        public FileDownloadParameters(ServerPath serverPath, LocalPath localPath, long size, FileHash hash,
            bool deleteLocalFileOnError, long position, string cryptoState)
            : base(serverPath, localPath, size, hash, deleteLocalFileOnError, cryptoState)
        {
            Guard.Requires(position >= 0, "position");

            this.Position = position;
        }

        /// <summary>
        /// Gets the position in the file to download from (NOTE: it makes sense for files with Replace behavior
        /// (SimpleDownloadedFile)).
        /// </summary>
        public long Position { get; private set; }

        /// <summary>
        /// Gets the target path to download to.
        /// </summary>
        public override Path TargetPath
        {
            get { return this.LocalPath; }
        }
    }
}
