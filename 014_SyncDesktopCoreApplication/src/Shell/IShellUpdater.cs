/*
 * Signals a status change for a path given as a string, and reloads shell extensions.
 */
namespace Sync.Desktop.Core.Application.Shell
{
    public interface IShellUpdater
    {
        void NotifyStatusChanged(string path);

        void ReloadShellExtensions();
    }
}
