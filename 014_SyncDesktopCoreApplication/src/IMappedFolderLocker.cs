using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Application
{
    /// <summary>
    /// Keeps the local folders of the mappings locked while the service runs.
    /// </summary>
    public interface IMappedFolderLocker : IService
    {
    }
}
