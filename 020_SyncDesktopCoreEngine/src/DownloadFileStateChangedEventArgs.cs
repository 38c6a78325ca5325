/*
 * Event data pairing a file's Guid with the DownloadFileState it moved to, both set once at
 * construction.
 */
using System;

namespace Sync.Desktop.Core.Engine
{
    public sealed class DownloadFileStateChangedEventArgs : EventArgs
    {
        public DownloadFileStateChangedEventArgs(Guid fileId, DownloadFileState downloadFileState)
        {
            FileId = fileId;
            DownloadFileState = downloadFileState;
        }

        public Guid FileId { get; }
        public DownloadFileState DownloadFileState { get; }
    }
}
