using System;

namespace Sync.Desktop.Core.CoreFx.IO
{
    /// <summary>
    /// Changes that can occur to a file or folder (the values of System.IO.WatcherChangeTypes).
    /// </summary>
    [Flags]
    public enum WatcherChangeTypes
    {
        Created = 1,
        Deleted = 2,
        Changed = 4,
        Renamed = 8,
        All = Created | Deleted | Changed | Renamed
    }
}
