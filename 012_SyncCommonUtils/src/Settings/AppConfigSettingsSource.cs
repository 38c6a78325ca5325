/*
 * Exposes the application's appSettings section as a settings source, reading single keys directly
 * and copying every pair into a new case-sensitive dictionary on request.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace Sync.Common.Utils.Settings
{
    public class AppConfigSettingsSource : ISettingsSource
    {
        /// <summary>
        /// Captured once, when the type is first initialized.
        /// </summary>
        private static readonly NameValueCollection Settings = ConfigurationManager.AppSettings;

        public string GetValue(string key)
        {
            return Settings[key];
        }

        public IDictionary<string, string> GetSettings()
        {
            var settings = new Dictionary<string, string>();

            for (var i = 0; i < Settings.Count; i++)
            {
                settings[Settings.GetKey(i)] = Settings[i];
            }

            return settings;
        }
    }
}
