/*
 * Rejects a candidate local path that equals, contains or lies inside any folder already used by a
 * mapping.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class LocalFolderIsNotAncestorOrDescendantOfMappedFolderValidationRule : ILocalPathValidationRule
    {
        private readonly IEnumerable<LocalPath> mappingsLocalPaths;

        public LocalFolderIsNotAncestorOrDescendantOfMappedFolderValidationRule(IEnumerable<LocalPath> mappingsLocalPaths)
        {
            Guard.NotNull(mappingsLocalPaths, "mappingsLocalPaths");

            // The sequence is kept as given and enumerated again on every IsValid call.
            this.mappingsLocalPaths = mappingsLocalPaths;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            foreach (var mappingLocalPath in mappingsLocalPaths)
            {
                // The two checks cover both directions, and equality is covered by the first. An
                // empty mapping list makes every path valid.
                if (mappingLocalPath.IsDescendantOrEqual(localPath) || localPath.IsDescendant(mappingLocalPath))
                    return false;
            }

            return true;
        }
    }
}
