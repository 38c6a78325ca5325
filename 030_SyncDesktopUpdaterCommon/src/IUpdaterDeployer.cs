using Sync.Desktop.Updater.Common.Commands;

namespace Sync.Desktop.Updater.Common {
    /// <summary>
    /// Deploys the updater to a separate place and launches it with a command.
    /// </summary>
    public interface IUpdaterDeployer {
        void StartUpdaterFromTempFolder(UpdaterCommand updaterCommand);
    }
}
