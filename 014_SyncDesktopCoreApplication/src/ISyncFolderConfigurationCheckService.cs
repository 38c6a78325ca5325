/*
 * Raises a plain event when an inconsistency is found and a typed event for a sync folder path
 * inconsistency.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface ISyncFolderConfigurationCheckService
    {
        event EventHandler InconsistensyFound;

        event EventHandler<SyncFolderPathInconsistencyEventArgs> SyncFolderPathInconsistent;
    }
}
