using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
    public class UpdaterStateManager : IUpdaterStateManager
    {
        private static readonly TimeSpan UpdateInstallationRetryInterval = TimeSpan.FromHours(4);
        private readonly IUpdaterStateRepository updaterStateRepository;

        public UpdaterStateManager(IUpdaterStateRepository updaterStateRepository)
        {
            Guard.NotNull(updaterStateRepository, "updaterStateRepository");
            this.updaterStateRepository = updaterStateRepository;
        }

        /// <summary>
        /// Checks if it is appropraite for an update install attempt to be made at this moment.
        /// Determines such permission taking into account the last attempt success/failure and the time and length of past attempts.
        /// </summary>
        /// <returns>True if updater can attempt to install an update at this moment, false otherwise</returns>
        public bool CanAttemptUpdateInstallation()
        {
            var updaterState = updaterStateRepository.GetState();
            
            // Allow attempt if this is the first attempt ever
            if (!updaterState.LastInstallAttempt.HasValue)
            {
                return true;
            }

            // Allow attempt if the last attempt succeded (if something new came up we don't want to wait)
            if (updaterState.LastSuccessfullInstall != null
                && (updaterState.LastSuccessfullInstall >= updaterState.LastInstallAttempt))
            {
                return true;
            }

            // Allow attempt if last failed attempt was more than X hours ago
            var sinceLastUpdateInstallAttempt = DateTime.UtcNow - updaterState.LastInstallAttempt;
            if (sinceLastUpdateInstallAttempt > UpdateInstallationRetryInterval)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the state to include information about last update check
        /// </summary>
        public void OnUpdateChecked()
        {
            var updaterState = updaterStateRepository.GetState();
            updaterState.LastUpdateCheck = DateTime.UtcNow;
            updaterStateRepository.SaveState(updaterState);
        }

        /// <summary>
        /// Saves the state to include information about attempted installation
        /// </summary>
        public void OnInstallationAttempted()
        {
            var updaterState = updaterStateRepository.GetState();
            updaterState.LastInstallAttempt = DateTime.UtcNow;
            updaterStateRepository.SaveState(updaterState);
        }

        /// <summary>
        /// Saves the state to include information about sucessfull installation
        /// </summary>
        public void OnInstallationSucceeded()
        {
            var updaterState = updaterStateRepository.GetState();
            updaterState.LastSuccessfullInstall = DateTime.UtcNow;
            updaterStateRepository.SaveState(updaterState);
        }
    }
}
