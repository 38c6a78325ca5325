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
        IncludeTags = 1 << 4,

        // Always in the listing: the folder itself and the file locks of its entries.
        IncludeSelf = 1 << 5,
        IncludeFileLocks = 1 << 6,

        // Other names that callers use for the flags above.
        RecursiveFlag = Recursive,
        Permissions = IncludePermissions,
        Tags = IncludeTags,
        IncludeSharingInfo = IncludeShares
    }
}
