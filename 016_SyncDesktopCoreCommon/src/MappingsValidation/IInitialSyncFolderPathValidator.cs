/*
 * Checks a local path chosen as an initial sync folder and returns a validation result.
 */
namespace Sync.Desktop.Core.Common.MappingsValidation
{
    public interface IInitialSyncFolderPathValidator
    {
        MappedFolderLocalValidationResult ValidateInitialSyncFolderPath(string mappingLocalPath);
    }
}
