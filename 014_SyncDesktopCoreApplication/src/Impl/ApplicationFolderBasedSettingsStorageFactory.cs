/*
 * Builds a JsonFileCustomSettingsStorage for the file application.settings inside the given
 * folder; each Create call returns a new storage object with its own settings, not yet loaded.
 */
using System.IO;

using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class ApplicationFolderBasedSettingsStorageFactory
    {
        private readonly string folderPath;

        public ApplicationFolderBasedSettingsStorageFactory(string folderPath)
        {
            Guard.NotNull(folderPath, "folderPath");

            this.folderPath = folderPath;
        }

        public ICustomSettingsStorage Create()
        {
            var settingsFilePath = Path.Combine(this.folderPath, "application.settings");
            var storage = new JsonFileCustomSettingsStorage(settingsFilePath);

            return storage;
        }
    }
}
