namespace Sync.Desktop.Updater.Application.Core
{
    /// <summary>
    /// Determines if it is appropriate to attempt to install an update, records the state
    /// </summary>
    public interface IUpdaterStateManager
    {
        bool CanAttemptUpdateInstallation();

        void OnUpdateChecked();

        void OnInstallationAttempted();

        void OnInstallationSucceeded();
    }
}
