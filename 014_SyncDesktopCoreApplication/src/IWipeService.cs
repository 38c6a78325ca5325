using Sync.Desktop.Core.Common.Services;

namespace Sync.Desktop.Core.Application
{
    /// <summary>
    /// Watches the client's status on the server and restarts the application to wipe its data when a wipe is requested.
    /// </summary>
    public interface IWipeService : IService
    {
    }
}
