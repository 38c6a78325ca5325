using Sync.Desktop.Updater.Application.Core.Impl;

namespace Sync.Desktop.Updater.Application.Core
{
    public interface IUpdaterStateRepository
    {
        /// <summary>
        /// Reads the <see cref="UpdaterState"/> from the repository
        /// </summary>
        /// <returns>UpdaterState</returns>
        UpdaterState GetState();

        /// <summary>
        /// Saves the <see cref="UpdaterState"/> in the repository
        /// </summary>
        /// <param name="updaterState">UpdaterState</param>
        void SaveState(UpdaterState updaterState);
    }
}
