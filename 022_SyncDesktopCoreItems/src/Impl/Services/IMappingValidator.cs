/*
 * Validates creating a mapping from a local path to an effective server path, and removing one by
 * either path, each returning a MappingValidationResult; Initialize hands it an item manager.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using Sync.Common.Entities.FileSystem;

    public interface IMappingValidator
    {
        MappingValidationResult ValidateMappingCreation(LocalPath localPath, ServerPath effectiveServerPath);

        MappingValidationResult ValidateMappingRemoval(LocalPath localPath);

        MappingValidationResult ValidateMappingRemoval(ServerPath serverPath);

        void Initialize(IItemManager itemManager);
    }
}
