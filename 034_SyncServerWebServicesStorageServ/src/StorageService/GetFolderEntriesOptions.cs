using System;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    [Flags]
    public enum GetFolderEntriesOptions
    {
        None = 0,
        Recursive = 1 << 0,
        IncludeDeleted = 1 << 1,
        IncludePermissions = 1 << 2,
        IncludeShares = 1 << 3,
        IncludeTags = 1 << 4
    }
}
