/*
 * Extends the server-path folder updater with setters for permissions, tags and file locks;
 * because it is also IDisposable and IBatchUpdater, a caller can scope it with a using block.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;

namespace Sync.Desktop.Core.Items
{
    public interface IServerFolderUpdater : IFolderUpdater<ServerPath>, IBatchUpdater, IDisposable
    {
        void SetPermissions(ServerPath path, FileSystemEntryType type, IEnumerable<Permission> permissions);
        void SetTags(ServerPath path, FileSystemEntryType type, string[] tags);
        void AddFileLock(ServerFileLock fileLock);
    }
}
