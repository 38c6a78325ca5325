/*
 * Keeps string key/value settings in a JSON file. The file is read lazily on the first ReadAll or
 * Clear, and changes stay in memory until SaveChanges. SaveChanges writes the whole dictionary as
 * one JSON object, or deletes the file when no settings are left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Sync.Common.Contracts;

using Newtonsoft.Json;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class JsonFileCustomSettingsStorage : ICustomSettingsStorage
    {
        private readonly string filePath;

        private Dictionary<string, string> settings;

        public JsonFileCustomSettingsStorage(string filePath)
        {
            Guard.NotNull(filePath, "filePath");

            this.filePath = filePath;
        }

        /// <summary>
        /// Returns the internal dictionary, not a copy, so edits made to it are written by the next
        /// SaveChanges.
        /// </summary>
        public IDictionary<string, string> ReadAll()
        {
            this.EnsureSettingsLoaded();

            return this.settings;
        }

        /// <summary>
        /// Copies the given pairs, so later changes to newSettings do not reach the storage; the
        /// file does not need to be read first.
        /// </summary>
        public void ReplaceAll(IDictionary<string, string> newSettings)
        {
            Guard.NotNull(newSettings, "newSettings");

            this.settings = new Dictionary<string, string>(newSettings);
        }

        public void Clear()
        {
            this.EnsureSettingsLoaded();
            this.settings.Clear();
        }

        public void SaveChanges()
        {
            // Nothing was loaded or replaced, so there is nothing to write and the file is left as
            // it is.
            if (this.settings == null)
            {
                return;
            }

            if (this.settings.Count == 0)
            {
                if (File.Exists(this.filePath))
                {
                    File.Delete(this.filePath);
                }

                return;
            }

            var settingsFolderPath = Path.GetDirectoryName(this.filePath);

            // GetDirectoryName returns null for a root path, which has no folder to create.
            if (settingsFolderPath == null)
            {
                throw new InvalidOperationException("Unsupported file path: " + this.filePath);
            }

            // Creates the folder when it is missing and does nothing if it already exists.
            Directory.CreateDirectory(settingsFolderPath);

            var serializedSettings =
                JsonConvert.SerializeObject(
                    this.settings.ToDictionary(x => x.Key, x => x.Value));

            File.WriteAllText(this.filePath, serializedSettings);
        }

        private void EnsureSettingsLoaded()
        {
            if (this.settings != null)
            {
                return;
            }

            if (File.Exists(this.filePath))
            {
                var serializedSettings = File.ReadAllText(this.filePath);
                this.settings = new Dictionary<string, string>(JsonConvert.DeserializeObject<Dictionary<string, string>>(serializedSettings));
            }
            else
            {
                this.settings = new Dictionary<string, string>();
            }
        }
    }
}
