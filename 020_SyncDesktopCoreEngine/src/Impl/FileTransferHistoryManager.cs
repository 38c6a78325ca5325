/*
 * Exposes a single FileTransferHistory capped at 50 entries through IFileTransferHistoryManager,
 * checking arguments and then passing each call straight through. Locking, de-duplication by
 * server path and newest-first ordering all come from the wrapped history.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Engine.Impl
{
    public sealed class FileTransferHistoryManager : IFileTransferHistoryManager
    {
        private const int MaxFileTransferHistoryItemCount = 50;

        private readonly FileTransferHistory fileTransferHistory;

        public FileTransferHistoryManager()
        {
            fileTransferHistory = new FileTransferHistory(MaxFileTransferHistoryItemCount);
        }

        public bool HasItems
        {
            get
            {
                return fileTransferHistory.HasItems;
            }
        }

        public void AddItem(FileTransferHistoryItem item)
        {
            Guard.NotNull(item, "item");

            fileTransferHistory.AddItem(item);
        }

        /// <summary>
        /// The limit here is per call and independent of the 50-item storage cap.
        /// </summary>
        public IEnumerable<FileTransferHistoryItem> GetItems(int maxItemCount)
        {
            Guard.Requires(maxItemCount > 0, "maxItemCount");

            return fileTransferHistory.GetItems(maxItemCount);
        }
    }
}
