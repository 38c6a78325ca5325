/*
 * Reacts to a change of the application service's state by storing the new state, setting the
 * tray's pause/resume and settings menu items, and calling the handler for the new substate. A
 * stopping state disables both items and returns right after OnApplicationStopping, so no substate
 * handler runs. The StartingExtendedApi substate runs the started, logged-in and folder-policy
 * steps in that order. All of this must run on the UI thread, which the first call checks.
 */
using Sync.Desktop.Common.UI;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Mac
{
    public partial class MacTrayApplicationController
    {
        /// <summary>
        /// Brings the tray (menu, icon, windows) in line with a new state of the application service.
        /// </summary>
        private void HandleApplicationStateChange(ApplicationStateInfo oldState, ApplicationStateInfo newState)
        {
            UIThreadHelper.EnsureRunningOnUIThread();

            // The state is stored first, so any handler called below that reads
            // applicationStateInfo sees the new state.
            applicationStateInfo = newState;

            if (newState.State == ApplicationState.Stopping)
            {
                pauseResumeMenuItem.Enabled = false;
                showSettingsWindowItem.Enabled = false;
                OnApplicationStopping();
                return;
            }

            if (newState.State == ApplicationState.Running)
            {
                pauseResumeMenuItem.Enabled = true;
                // The title follows the substate: SyncDisabled offers "Resume syncing", and any
                // other running substate offers "Pause syncing".
                pauseResumeMenuItem.Title = newState.Substate == ApplicationSubstate.SyncDisabled ? "Resume syncing" : "Pause syncing";
                // The settings item is enabled only while settingsViewController is null.
                showSettingsWindowItem.Enabled = settingsViewController == null;
            }

            switch (newState.Substate)
            {
                case ApplicationSubstate.WaitingForCredentials:
                    OnWaitingForCredentials();
                    break;
                case ApplicationSubstate.CannotVerifyStoredCredentials:
                    OnCannotVerifyStoredCredentials();
                    break;
                // WaitingForClientCategory and ConfiguringSyncFolder share one handler.
                case ApplicationSubstate.WaitingForClientCategory:
                case ApplicationSubstate.ConfiguringSyncFolder:
                    OnWaitingForClientCategory();
                    break;
                case ApplicationSubstate.WaitingForSyncFolderSettings:
                    OnWaitingForSyncFolderSettings();
                    break;
                case ApplicationSubstate.WaitingForSelectiveSyncSettings:
                    OnWaitingForSelectiveSyncSettings();
                    break;
                case ApplicationSubstate.Updating:
                    OnUpdating();
                    break;
            }

            // The services (the policy manager among them) run once the update step has started them; the first-run
            // actions (opening the sync folder) need the running state too.
            if (newState.Substate == ApplicationSubstate.StartingExtendedApi)
            {
                OnApplicationStarted();
                OnLoggedIn();
                EnsureFolderSyncPolicyNotificationsFollowed();
            }
        }
    }
}
