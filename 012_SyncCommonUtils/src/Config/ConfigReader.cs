/*
 * Reads named entries from the application settings of the configuration file and converts them to
 * strings, URIs, GUIDs, booleans and integers. Every typed reader first calls ReadString, which
 * raises ConfigurationErrorsException when a required entry is missing or empty, and then adds its
 * own parsing. The URI and GUID readers also throw for a required entry that doesn't parse, and
 * otherwise return null or Guid.Empty. The bool and int readers never report a parse failure.
 */
namespace Sync.Common.Utils.Config
{
    using System;
    using System.Configuration;
    using Sync.Common.Contracts;

    /// <summary>
    ///     Provides the functionalities for easy config file readout.
    /// </summary>
    /// <remarks>
    ///     Values are read from the application settings of the configuration file.
    /// </remarks>
    public class ConfigReader : IConfigReader
    {
        /// <summary>
        ///     Reads a string value from the cofiguration or throws exception if needed.
        /// </summary>
        /// <param name="name">The key to read.</param>
        /// <param name="isRequired">
        ///     A value indicating whether the key is required.
        ///     If true and the value is missing exception will be thrown.
        ///     If false, the exception will not be thrown and <see langword="null" /> value will be returned.
        /// </param>
        /// <returns>
        ///     Read value.
        /// </returns>
        /// <exception cref="ConfigurationErrorsException"><paramref name="isRequired"/> is <see langword="true"/>
        /// and paramater is not found.</exception>
        public string ReadString(string name, bool isRequired = true)
        {
            Guard.NotNullOrEmpty(name, "name");

            // AppSettings returns null for a key that isn't present.
            var value = ConfigurationManager.AppSettings[name];
            // An empty value counts as missing only when required; an optional empty entry is
            // returned as the empty string, not null.
            if (isRequired && string.IsNullOrEmpty(value))
            {
                throw new ConfigurationErrorsException(string.Format("Configuration parameter '{0}' is missing.", name));
            }

            return value;
        }

        /// <summary>
        ///     Reads an URI value from the cofiguration or throws exception if needed.
        /// </summary>
        /// <param name="name">The key to read.</param>
        /// <param name="isRequired">
        ///     A value indicating whether the key is required.
        ///     If true and the value is missing exception will be thrown.
        ///     If false, the exception will not be thrown and <see langword="null" /> value will be returned.
        /// </param>
        /// <returns>
        ///     Read value.
        /// </returns>
        /// <exception cref="ConfigurationErrorsException">
        ///     <paramref name="isRequired" /> is <see langword="true" />
        ///     and paramater is not found.
        /// </exception>
        public Uri ReadUri(string name, bool isRequired = true)
        {
            Guard.NotNullOrEmpty(name, "name");

            Uri value;
            // When the entry is required, a missing value has already thrown inside ReadString, so
            // the URI check below is reached with text present.
            string uriString = ReadString(name, isRequired);
            // Only absolute URIs are accepted; a relative value such as "folder/page" fails
            // TryCreate and is treated like an invalid entry.
            if (string.IsNullOrEmpty(uriString) || !Uri.TryCreate(uriString, UriKind.Absolute, out value))
            {
                if (isRequired)
                {
                    throw new ConfigurationErrorsException(string.Format("Configuration parameter '{0}' is not valid URI.", name));
                }

                // An optional entry that is missing or unparseable yields null.
                value = null;
            }

            return value;
        }

        /// <summary>
        ///     Reads a GUID value from the cofiguration or throws exception if needed.
        /// </summary>
        /// <param name="name">The key to read.</param>
        /// <param name="isRequired">
        ///     A value indicating whether the key is required.
        ///     If true and the value is missing exception will be thrown.
        ///     If false, the exception will not be thrown and <see cref="Guid.Empty" /> value will be returned.
        /// </param>
        /// <returns>
        ///     Read value.
        /// </returns>
        /// <exception cref="ConfigurationErrorsException">
        ///     <paramref name="isRequired" /> is <see langword="true" />
        ///     and paramater is not found.
        /// </exception>
        public Guid ReadGuid(string name, bool isRequired = true)
        {
            Guard.NotNullOrEmpty(name, "name");

            Guid value;
            string guidString = ReadString(name, isRequired);
            // Guid.TryParse accepts the usual formats, such as 32 hex digits with or without
            // hyphens, braces or parentheses.
            if (string.IsNullOrEmpty(guidString) || !Guid.TryParse(guidString, out value))
            {
                if (isRequired)
                {
                    throw new ConfigurationErrorsException(string.Format("Configuration parameter '{0}' is not valid GUID.", name));
                }

                // An optional entry that is missing or unparseable yields Guid.Empty.
                value = Guid.Empty;
            }

            return value;
        }

        /// <summary>
        ///     Reads a bool value from the cofiguration or throws exception if needed.
        /// </summary>
        /// <param name="name">The key to read.</param>
        /// <param name="isRequired">
        ///     A value indicating whether the key is required.
        ///     If true and the value is missing exception will be thrown.
        ///     If false, the exception will not be thrown and default (<see langword="false" />) value will be returned.
        /// </param>
        /// <returns>
        ///     Parsed value.
        /// </returns>
        public bool ReadBool(string name, bool isRequired = true)
        {
            Guard.NotNullOrEmpty(name, "name");

            bool value;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace. For any other text, or for a missing optional entry, value stays false,
            // so an unparseable required entry also returns false rather than throwing.
            bool.TryParse(this.ReadString(name, isRequired), out value);
            return value;
        }

        /// <summary>
        ///     Reads a int value from the cofiguration or throws exception if needed.
        /// </summary>
        /// <param name="name">The key to read.</param>
        /// <param name="isRequired">
        ///     A value indicating whether the key is required.
        ///     If true and the value is missing exception will be thrown.
        ///     If false, the exception will not be thrown and default (0) value will be returned.
        /// </param>
        /// <returns>
        ///     Parsed value.
        /// </returns>
        public int ReadInt(string name, bool isRequired = true)
        {
            Guard.NotNullOrEmpty(name, "name");

            int value;
            // int.TryParse uses the current culture's integer format. Text that is not a whole
            // number or lies outside the int range, for example "12.5" or "3000000000", leaves
            // value at 0 whether or not the entry is required.
            int.TryParse(this.ReadString(name, isRequired), out value);
            return value;
        }
    }
}
