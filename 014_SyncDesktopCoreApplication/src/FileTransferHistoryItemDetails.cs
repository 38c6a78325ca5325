/*
 * Pairs a transfer history item with the file's local path and a caller-supplied flag saying
 * whether that file exists; nothing here checks the disk. Item and path are checked with
 * Guard.NotNull and are fixed after construction.
 */
using Sync.Desktop.Core.Engine;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application
{
    public class FileTransferHistoryItemDetails
    {
        public FileTransferHistoryItemDetails(FileTransferHistoryItem item, LocalPath fileLocalPath, bool fileExists)
        {
            Guard.NotNull(item, "item");
            Guard.NotNull(fileLocalPath, "fileLocalPath");

            this.Item = item;
            this.FileLocalPath = fileLocalPath;
            this.FileExists = fileExists;
        }

        public FileTransferHistoryItem Item { get; private set; }

        public LocalPath FileLocalPath { get; private set; }

        public bool FileExists { get; private set; }
    }
}
