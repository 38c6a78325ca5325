using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Storage
{
    /// <summary>
    /// A class representing file transfer information.
    /// </summary>
    public class FileTransferInfo
    {
        /// <summary>
        /// Initializes a new instance of the FileTransferInfo class) with specified 
        /// <paramref name="parameters"/>, <paramref name="id"/>, <paramref name="status"/>,
        /// <paramref name="totalBytes"/>, and <paramref name="transferedBytes"/>.
        /// </summary>
        /// <param name="parameters">File transfer parameters</param>
        /// <param name="id">File transfer ID</param>
        /// <param name="status">File transfer status</param>
        /// <param name="totalBytes">Total number of bytes</param>
        /// <param name="transferedBytes">Number of already transfered bytes</param>
        public FileTransferInfo(FileTransferParameters parameters, Guid id, FileTransferStatus status,
            long? totalBytes, long transferedBytes)
        {
            Guard.NotNull(parameters, "parameters");

            this.Parameters = parameters;
            this.ID = id;
            this.Status = status;
            this.TotalBytes = totalBytes;
            this.TransferedBytes = transferedBytes;
        }

        /// <summary>
        /// Gets file transfer parameters.
        /// </summary>
        public FileTransferParameters Parameters { get; private set; }

        /// <summary>
        /// Gets file transfer ID.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Gets file transfer status.
        /// </summary>
        public FileTransferStatus Status { get; private set; }

        /// <summary>
        /// Gets the total number of bytes.
        /// </summary>
        public long? TotalBytes { get; private set; }

        /// <summary>
        /// Gets the number of already transfered bytes.
        /// </summary>
        public long TransferedBytes { get; private set; }

        /// <summary>
        /// Gets the progress percentage.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                if (this.Status == FileTransferStatus.Done)
                {
                    return 100;
                }

                if (this.Status == FileTransferStatus.InProgress)
                {
                    if (this.TotalBytes != null)
                    {
                        if (this.TotalBytes.Value > 0)
                        {
                            return (int)((double)this.TransferedBytes / this.TotalBytes.Value * 100.0);
                        }
                    }
                }

                return 0;
            }
        }
    }
}
