using System.Collections.Generic;

namespace Sync.Common.Utils.Settings
{
    /// <summary>
    /// Source of application settings.
    /// </summary>
    public interface ISettingsSource
    {
        /// <summary>
        /// Returns the value of the specified setting, or null if the source does not have it.
        /// </summary>
        string GetValue(string key);

        /// <summary>
        /// Gets all settings of the source.
        /// </summary>
        IDictionary<string, string> GetSettings();
    }
}
