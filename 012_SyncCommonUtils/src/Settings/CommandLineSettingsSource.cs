/*
 * Serves settings parsed from /key:value command-line arguments, by default those of the current
 * process, and matches keys case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Utils.Extensions;

namespace Sync.Common.Utils.Settings
{
    public class CommandLineSettingsSource : ISettingsSource
    {
        private readonly IDictionary<string, string> parameters;

        public CommandLineSettingsSource(IEnumerable<string> commandLineParameters)
        {
            this.parameters = CommandLineHelper.ParseParameters(commandLineParameters);
        }

        /// <summary>
        /// Skip(1) leaves out the program path, which GetCommandLineArgs puts first.
        /// </summary>
        public CommandLineSettingsSource()
            : this(Environment.GetCommandLineArgs().Skip(1))
        {
        }

        public string GetValue(string key)
        {
            return this.parameters.GetValueOrDefault(key);
        }

        public Dictionary<string, string> GetValues()
        {
            // Returns a fresh case-insensitive copy, so callers can change it without affecting
            // this source.
            return new Dictionary<string, string>(this.parameters, StringComparer.OrdinalIgnoreCase);
        }

        IDictionary<string, string> ISettingsSource.GetSettings()
        {
            return GetValues();
        }
    }
}
