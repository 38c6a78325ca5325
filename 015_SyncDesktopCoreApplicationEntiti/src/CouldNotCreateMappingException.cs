/*
 * Exception for a failed mapping between a local and a server path, keeping the reason and both
 * paths as properties and in the message.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class CouldNotCreateMappingException : Exception
    {
        /// <summary>
        /// Null paths appear as empty text in the message but stay null in the properties.
        /// </summary>
        public CouldNotCreateMappingException(CouldNotCreateMappingReason reason, string localPath, string serverPath)
            : base(string.Format("Failed to create mapping. ServerPath: {0}, LocalPath: {1}, Reason: {2}", serverPath ?? string.Empty, localPath ?? string.Empty, reason))
        {
            Reason = reason;
            LocalPath = localPath;
            ServerPath = serverPath;
        }

        /// <summary>
        /// Server path is left null, so the message shows an empty ServerPath.
        /// </summary>
        public CouldNotCreateMappingException(CouldNotCreateMappingReason reason, string localPath)
            : this(reason, localPath, null)
        {
        }

        public CouldNotCreateMappingReason Reason { get; private set; }

        public string LocalPath { get; private set; }

        public string ServerPath { get; private set; }
    }
}
