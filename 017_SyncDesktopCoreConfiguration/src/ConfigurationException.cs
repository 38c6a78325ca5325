using System;
using Sync.Desktop.Core.Common;

namespace Sync.Desktop.Core.Configuration
{
    /// <summary>
    /// Raised when the configuration lacks a value that is asked for.
    /// </summary>
    [Serializable]
    public class ConfigurationException : SyncException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ConfigurationException(string message)
            : base(message)
        {
        }
    }
}
