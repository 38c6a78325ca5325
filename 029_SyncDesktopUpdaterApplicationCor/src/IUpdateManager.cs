/*
 * Declares both a check for a newer version and a combined check-then-install step.
 */
namespace Sync.Desktop.Updater.Application.Core
{
    public interface IUpdateManager
    {
        bool IsNewVersionAvailable();
        void CheckForNewVersionAndInstall();
    }
}
