/*
 * Bundles the download and upload progress of file transfers; both are set once in the constructor
 * after null checks and have private setters.
 */
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Entities
{
    public class SyncProgress
    {
        /// <summary>
        /// Shared starting value, built once, with each slot given the matching transfer type.
        /// </summary>
        public static readonly SyncProgress Default = new SyncProgress(
            new FileTransferProgress(FileTransferType.Download), new FileTransferProgress(FileTransferType.Upload));

        public SyncProgress(FileTransferProgress download, FileTransferProgress upload)
        {
            Guard.NotNull(download, "download");
            Guard.NotNull(upload, "upload");
            Download = download;
            Upload = upload;
        }

        public FileTransferProgress Download { get; private set; }

        public FileTransferProgress Upload { get; private set; }
    }
}
