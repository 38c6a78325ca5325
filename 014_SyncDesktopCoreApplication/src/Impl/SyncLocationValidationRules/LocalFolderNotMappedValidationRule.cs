/*
 * Rejects a candidate local path only when it is exactly one of the folders already used by a
 * mapping.
 */
using System.Collections.Generic;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class LocalFolderNotMappedValidationRule : ILocalPathValidationRule
    {
        private readonly IEnumerable<LocalPath> mappingsLocalPaths;

        public LocalFolderNotMappedValidationRule(IEnumerable<LocalPath> mappingsLocalPaths)
        {
            Guard.NotNull(mappingsLocalPaths, "mappingsLocalPaths");

            this.mappingsLocalPaths = mappingsLocalPaths;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            foreach (var mappingLocalPath in mappingsLocalPaths)
            {
                // The comparison uses LocalPath's == operator. Nested paths are not rejected by
                // this rule, and an empty mapping list makes every path valid.
                if (mappingLocalPath == localPath)
                    return false;
            }

            return true;
        }
    }
}
