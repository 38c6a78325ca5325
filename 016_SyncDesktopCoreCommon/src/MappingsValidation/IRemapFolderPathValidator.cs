/*
 * Checks the local path for a remapped folder and returns a validation result.
 */
namespace Sync.Desktop.Core.Common.MappingsValidation
{
    public interface IRemapFolderPathValidator
    {
        MappedFolderLocalValidationResult ValidateRemapPath(string mappingLocalPath);
    }
}
