/*
 * Declares a provider of syncable top-level folder wrappers for a policy type, and a resolver that
 * turns a TopLevelFoldersName into a local path, a display name or a server path; the unvalidated
 * local path is returned as a plain string.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies;

namespace Sync.Desktop.Core.Items
{
    public interface ITopLevelFoldersWrappersProvider
    {
        TopLevelFolderWrapper[] GetSyncableTopLevelFolderWrappers(PolicyType policyType);
    }

    public interface ITopLevelFolderResolver
    {
        LocalPath GetTopLevelFolderLocalPath(TopLevelFoldersName topLevelFoldersName);
        string GetTopLevelFolderDisplayName(TopLevelFoldersName topLevelFoldersName);
        ServerPath GetToplevelFolderServerPath(TopLevelFoldersName topLevelFoldersName);
        string GetUnvalidatedTopLevelFolderLocalPath(TopLevelFoldersName topLevelFoldersName);
    }
}
