/*
 * Reports watcher failures as a SyncException, optionally wrapping the underlying exception as its
 * inner cause.
 */
using System;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Indexer.Local.Impl;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers
{
    public class WatcherException : SyncException
    {
        public WatcherException(string message) : base(message)
        {
        }

        public WatcherException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
