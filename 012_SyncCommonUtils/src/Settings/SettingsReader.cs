/*
 * Looks a setting up across an ordered list of sources and turns the first value found into a
 * typed value, giving null when nothing is found or parsing fails. Each typed getter goes through
 * GetString, so source order decides every lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sync.Common.Utils.Settings
{
    /// <summary>
    /// Reads typed settings from several sources; the first source (in the order given) that has a setting wins.
    /// A missing or unparseable value gives null.
    /// </summary>
    public class SettingsReader
    {
        private readonly ISettingsSource[] sources;

        public SettingsReader(params ISettingsSource[] sources)
        {
            this.sources = sources;
        }

        public SettingsReader(IEnumerable<ISettingsSource> sources)
            : this(sources.ToArray())
        {
        }

        public string GetString(string key)
        {
            // Select and FirstOrDefault are lazy, so the sources after the first one that returns
            // non-null are not asked.
            return this.sources.Select(source => source.GetValue(key)).FirstOrDefault(value => value != null);
        }

        public string GetStringExpandingVars(string key)
        {
            var value = this.GetString(key);
            return value == null ? null : Environment.ExpandEnvironmentVariables(value);
        }

        public bool? GetBool(string key)
        {
            bool value;
            return bool.TryParse(this.GetString(key), out value) ? value : (bool?)null;
        }

        public int? GetInt(string key)
        {
            int value;
            // Invariant culture with NumberStyles.Integer allows surrounding white space and a
            // sign but no separators, so "1,000" gives null.
            return int.TryParse(this.GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
        }

        public TimeSpan? GetTimeSpan(string key)
        {
            TimeSpan value;
            return TimeSpan.TryParse(this.GetString(key), CultureInfo.InvariantCulture, out value) ? value : (TimeSpan?)null;
        }

        public Uri GetUri(string key)
        {
            Uri value;
            // Only absolute URIs are accepted; a relative value such as "folder/file" gives null.
            return Uri.TryCreate(this.GetString(key), UriKind.Absolute, out value) ? value : null;
        }

        public T? GetEnum<T>(string key) where T : struct
        {
            T value;
            // Names match ignoring case, and Enum.TryParse also accepts numeric text.
            return Enum.TryParse(this.GetString(key), true, out value) ? value : (T?)null;
        }

        /// <summary>
        /// All settings of all sources; where sources share a key, the first source's value wins.
        /// </summary>
        public IDictionary<string, string> GetSettings()
        {
            // Keys are merged ignoring case, and because sources are read in order, ContainsKey
            // keeps the first source's value even for keys that differ only in case.
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in this.sources.SelectMany(source => source.GetSettings()))
            {
                if (!settings.ContainsKey(pair.Key))
                    settings.Add(pair.Key, pair.Value);
            }

            return settings;
        }
    }
}
