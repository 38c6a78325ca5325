using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// Abstract base class for upload and download parameters (i.e., storage/cloud and local paths,
    /// terget paths, file sizes and hashes, etc.).
    /// </summary>
    public abstract class FileTransferParameters
    {
        /// <summary>
        /// Initializes a new instance of the FileTransferParameters class with the specified
        /// <paramref name="serverPath"/>, <paramref name="localPath"/>, <paramref name="size"/>, and
        /// <paramref name="hash"/>.
        /// </summary>
        /// <param name="serverPath">Cloud/storage path</param>
        /// <param name="localPath">Local path</param>
        /// <param name="size">Local file size</param>
        /// <param name="hash">Local file hash</param>
        /// <param name="deleteLocalFileOnError">A flag indicating whether to delete local file on download error</param>
        /// <param name="cryptoState">The crypto state for file.</param>
        protected FileTransferParameters(ServerPath serverPath, LocalPath localPath, long size, FileHash hash,
            bool deleteLocalFileOnError, string cryptoState)
        {
            Guard.NotNull(serverPath, "serverPath");
            Guard.NotNull(localPath, "localPath");
            Guard.Requires(size >= 0, "size");
            Guard.NotNull(hash, "hash");

            this.ServerPath = serverPath;
            this.LocalPath = localPath;
            this.Size = size;
            this.Hash = hash;
            this.DeleteLocalFileOnError = deleteLocalFileOnError;
            if (!String.IsNullOrEmpty(cryptoState))
            {
                this.CryptoTransfromCurrentState = cryptoState;
            }
        }

        /// <summary>
        /// Gets cloud/storage path.
        /// </summary>
        public ServerPath ServerPath { get; private set; }

        /// <summary>
        /// Gets local path.
        /// </summary>
        public LocalPath LocalPath { get; private set; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Gets the hash.
        /// </summary>
        public FileHash Hash { get; private set; }

        /// <summary>
        /// Gets a flag indicating whether to delete lcoal file on download error.
        /// </summary>
        public bool DeleteLocalFileOnError { get; private set; }

        /// <summary>
        /// Gets target path.
        /// </summary>
        public abstract Path TargetPath { get; }

        /// <summary>
        /// Gets the encryption state
        /// </summary>
        public string CryptoTransfromCurrentState { get; private set; }

        public string CryptoVersion { get; private set; }
    }
}
