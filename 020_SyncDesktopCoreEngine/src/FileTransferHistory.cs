/*
 * Keeps a bounded, thread-safe list of recent file transfers, newest first, with at most one entry
 * per server path. AddItem drops any older entry for the same path before inserting at the front,
 * so re-transferring a file moves it to the top instead of duplicating it.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Engine
{
    public class FileTransferHistory
    {
        /// <summary>
        /// Guards every read and write of items, since the list is shared across threads.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly int maxItemCount;
        private readonly LinkedList<FileTransferHistoryItem> items;

        public FileTransferHistory(int maxItemCount)
        {
            Guard.Requires(maxItemCount > 0, "maxItemCount");

            this.maxItemCount = maxItemCount;

            items = new LinkedList<FileTransferHistoryItem>();
        }

        public bool HasItems
        {
            get
            {
                lock (lockObject)
                {
                    return items.Any();
                }
            }
        }

        public void AddItem(FileTransferHistoryItem item)
        {
            Guard.NotNull(item, "item");

            lock (lockObject)
            {
                // The duplicate is removed before the capacity check, so replacing an existing
                // path never evicts another item. With maxItemCount 50 and 50 stored items, a new
                // path drops the oldest (last) item, while an already stored path just leaves 49
                // and needs no eviction.
                RemoveNodeByPath(item.PathMapping.ServerPath);
                if (items.Count + 1 > maxItemCount)
                {
                    items.RemoveLast();
                }

                items.AddFirst(item);
            }
        }

        /// <summary>
        /// This parameter shadows the field and only limits how many of the newest items are
        /// returned; asking for more than are stored returns them all.
        /// </summary>
        public IEnumerable<FileTransferHistoryItem> GetItems(int maxItemCount)
        {
            Guard.Requires(maxItemCount > 0, "maxItemCount");

            lock (lockObject)
            {
                // Take is deferred, so the sequence is handed to Copy while the lock is still
                // held.
                return items.Take(maxItemCount).Copy();
            }
        }

        /// <summary>
        /// Linear scan from newest to oldest using ServerPath's == operator; returns null when no
        /// entry matches.
        /// </summary>
        private LinkedListNode<FileTransferHistoryItem> FindNodeByPath(ServerPath serverPath)
        {
            var node = items.First;
            while (node != null)
            {
                if (node.Value.PathMapping.ServerPath == serverPath)
                {
                    return node;
                }

                node = node.Next;
            }

            return null;
        }

        private void RemoveNodeByPath(ServerPath serverPath)
        {
            var foundNode = FindNodeByPath(serverPath);
            if (foundNode != null)
            {
                items.Remove(foundNode);
            }
        }
    }
}
