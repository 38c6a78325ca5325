/*
 * Adds linked-folder and share registration to a server folder updater; AddShare carries its own
 * revision, while AddLinkedFolder does not.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items
{
    public interface IServerSyncFolderUpdater : IServerFolderUpdater
    {
        void AddLinkedFolder(ServerPath path, ServerPath linkPath, DateTime? linkCreationDate, bool isSyncedByDefault);
        void AddShare(ShareInvitation shareInvitation, long revision);
    }
}
