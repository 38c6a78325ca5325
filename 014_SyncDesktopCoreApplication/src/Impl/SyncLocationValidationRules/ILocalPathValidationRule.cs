/*
 * One check on a LocalPath, answering valid or not as a bool.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public interface ILocalPathValidationRule
    {
        bool IsValid(LocalPath localPath);
    }
}
