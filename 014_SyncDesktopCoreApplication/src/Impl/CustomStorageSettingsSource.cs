/*
 * Exposes a custom settings storage as a settings source. All pairs are read from the storage
 * once, on first access, and later lookups are served from that cached dictionary.
 */
using System.Collections.Generic;

using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.Settings;

namespace Sync.Desktop.Core.Application.Impl
{
    public sealed class CustomStorageSettingsSource : ISettingsSource
    {
        private readonly ICustomSettingsStorage storage;

        private IDictionary<string, string> settings;

        public CustomStorageSettingsSource(ICustomSettingsStorage storage)
        {
            Guard.NotNull(storage, "storage");

            this.storage = storage;
        }

        public string GetValue(string key)
        {
            this.EnsureSettings();

            return this.settings.GetValueOrDefault(key);
        }

        public IDictionary<string, string> GetSettings()
        {
            this.EnsureSettings();

            // Every call returns the same dictionary instance, so changes a caller makes to it are
            // seen by later GetValue calls.
            return this.settings;
        }

        private void EnsureSettings()
        {
            if (this.settings == null)
            {
                this.settings = this.storage.ReadAll();
            }
        }
    }
}
