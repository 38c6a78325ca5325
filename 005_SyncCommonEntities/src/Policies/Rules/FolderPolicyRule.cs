/*
 * Rule stating whether one folder, named by its relative path, is synced; both values are checked
 * once in the constructor and cannot change afterwards.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Policies.Rules
{
    public class FolderPolicyRule : PolicyRule
    {
        public FolderPolicyRule(string relativePath, bool isSynced)
        {
            Guard.NotNullOrEmpty(relativePath, "relativePath");
            // The FileSync top-level folder may only be created as synced, while any other path
            // accepts either flag.
            Guard.Assert(relativePath != TopLevelFoldersName.FileSync.GetStringValue() || isSynced,
                "relativePath != TopLevelFoldersName.FileSync.GetStringValue() || isSynced");

            RelativePath = relativePath;
            IsSynced = isSynced;
        }

        public string RelativePath { get; private set; }

        public bool IsSynced { get; private set; }
    }
}
