/*
 * Rejects sync locations that are, contain or lie inside well-known user and system folders, such
 * as the desktop, favorites, user profile, documents and drive roots. The top-level folder
 * resolver turns these folder names into paths once, in the constructor, and the paths are cached.
 * Each later check only compares the candidate against that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class ProhibitedDesktopFoldersValidationRule : ILocalPathValidationRule
    {
        private readonly ITopLevelFolderResolver topLevelFolderResolver;
        /// <summary>
        /// Filled only by the constructor, so later changes to where these folders live are not
        /// picked up.
        /// </summary>
        private readonly List<LocalPath> prohibitedFolders = new List<LocalPath>();

        public ProhibitedDesktopFoldersValidationRule(ITopLevelFolderResolver topLevelFolderResolver)
        {
            Guard.NotNull(topLevelFolderResolver, "topLevelFolderResolver");

            this.topLevelFolderResolver = topLevelFolderResolver;

            AddProhibitedTopLevelFolderPaths(new[]
            {
                TopLevelFoldersName.Desktop,
                TopLevelFoldersName.Favorites,
                TopLevelFoldersName.UserProfile,
                TopLevelFoldersName.SystemDrive,
                TopLevelFoldersName.RootDrive,
                TopLevelFoldersName.MyDocuments
            });
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            // Both directions are tested. A folder inside Desktop is rejected, and so is a parent
            // folder that contains the user profile.
            if (prohibitedFolders.Any(folder => localPath.IsDescendantOrEqual(folder) || folder.IsDescendantOrEqual(localPath)))
                return false;

            return true;
        }

        /// <summary>
        /// Each name is resolved on its own, so one folder the resolver cannot supply does not drop
        /// the others.
        /// </summary>
        private void AddProhibitedTopLevelFolderPaths(TopLevelFoldersName[] topLevelFolders)
        {
            foreach (var topLevelFolder in topLevelFolders)
            {
                LocalPath path;
                try
                {
                    path = topLevelFolderResolver.GetTopLevelFolderLocalPath(topLevelFolder);
                }
                catch (InvalidOperationException)
                {
                    // the resolver knows no such folder on this platform: nothing to keep the sync folder out of
                    continue;
                }
                // A null result is skipped, just like an InvalidOperationException, and adds no
                // restriction.
                if (path != null)
                    prohibitedFolders.Add(path);
            }
        }
    }
}
