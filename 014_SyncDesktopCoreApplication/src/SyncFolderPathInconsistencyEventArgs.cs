/*
 * Event data naming a root item's sync folder; the constructor checks the value with
 * Guard.NotNullOrEmpty, and it stays fixed afterwards.
 */
using System;

using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application
{
    public class SyncFolderPathInconsistencyEventArgs : EventArgs
    {
        public SyncFolderPathInconsistencyEventArgs(string rootItemSyncFolder)
        {
            Guard.NotNullOrEmpty(rootItemSyncFolder, "rootItemSyncFolder");

            this.RootItemSyncFolder = rootItemSyncFolder;
        }

        public string RootItemSyncFolder { get; private set; }
    }
}
