/*
 * Logs a user out locally, given their configuration and the application data folder path.
 */
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Application
{
    public interface ILogoutService
    {
        void LogoutUserLocally(UserConfiguration user, string applicationAppDataFolderPath);
    }
}
