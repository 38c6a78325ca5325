/*
 * Rewrites the settings file in the application folder. It loads the stored key/value pairs, drops
 * every key listed in ApplicationSettingsKeys.ExcludeFromRestartKeys, lays the caller's pairs over
 * the rest and saves the result. The folder path is read from the injected settings manager on
 * each call, and a new storage object is built each time, so nothing is cached between calls.
 */
using System.Collections.Generic;

using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class ApplicationDataFolderBasedSettingsManager : IApplicationDataFolderBasedSettingsManager
    {
        private readonly IApplicationSettingsManager applicationSettingsManager;

        public ApplicationDataFolderBasedSettingsManager(IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            this.applicationSettingsManager = applicationSettingsManager;
        }

        /// <summary>
        /// Merging an empty dictionary only removes the excluded keys; if no keys remain,
        /// SaveChanges deletes the file.
        /// </summary>
        public void ResetTemporarySettings()
        {
            AddOrUpdateSettings(new Dictionary<string, string>());
        }

        public void AddOrUpdateSettings(IDictionary<string, string> additionalSettings)
        {
            Guard.NotNull(additionalSettings, "additionalSettings");

            var storageFactory = new ApplicationFolderBasedSettingsStorageFactory(
                this.applicationSettingsManager.GetSettings().ApplicationFolderPath);
            var storage = storageFactory.Create();

            var settings = storage.ReadAll();

            foreach (var excludeKey in ApplicationSettingsKeys.ExcludeFromRestartKeys)
            {
                settings.Remove(excludeKey);
            }

            // The caller's values win, so a key that is both stored and passed in ends up with the
            // passed value.
            foreach (var kvp in additionalSettings)
            {
                settings[kvp.Key] = kvp.Value;
            }

            storage.ReplaceAll(settings);
            storage.SaveChanges();
        }
    }
}
