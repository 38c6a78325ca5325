/*
 * Validates a new mapping's local path against the local paths of the existing mappings and
 * returns a MappedFolderLocalValidationResult.
 */
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Common.MappingsValidation
{
    public interface IMappedFolderPathValidator
    {
        MappedFolderLocalValidationResult ValidateMappingPath(LocalPath mappingLocalPath, IEnumerable<LocalPath> mappingsLocalPaths);
    }
}
