using System;
using System.Collections.Generic;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Common.Settings
{
    /// <summary>
    /// Source for Application settings provided in environment variable in OS.
    /// </summary>
    public class EnvironmentVariableSettingsSource : ISettingsSource
    {
        private static readonly string SettingsEnvironmentVariableName = $"{CommonResources.ApplicationName}_ARGV";

        private static readonly IDictionary<string, string> Parameters = ParseParameters();

        /// <summary>
        /// Returns the value of the specified setting. If the setting does not exist, null is returned instead.
        /// </summary>
        /// <param name="key">The key of the setting to return.</param>
        /// <returns>Value of the setting.</returns>
        public string GetValue(string key)
        {
            return Parameters.GetValueOrDefault(key);
        }

        /// <summary>
        /// Gets list of settings.
        /// </summary>
        /// <returns>List of settings.</returns>
        public IDictionary<string, string> GetSettings()
        {
            return new Dictionary<string, string>(Parameters, StringComparer.OrdinalIgnoreCase);
        }

        private static IDictionary<string, string> ParseParameters()
        {
            string optionsString = Environment.GetEnvironmentVariable(SettingsEnvironmentVariableName);

            if (optionsString == null)
            {
                return new Dictionary<string, string>();
            }

            IEnumerable<string> parameters = CommandLineHelper.SplitParameters(optionsString);
            return CommandLineHelper.ParseParameters(parameters);
        }
    }
}
