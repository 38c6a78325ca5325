/*
 * Declares an internal exception with no extra state, and each of its constructors requires a
 * message.
 */
using System;

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
    internal class FileSpaceEventProcessingCanceledException : Exception
    {
        public FileSpaceEventProcessingCanceledException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes the cause to the base class, which exposes it as InnerException.
        /// </summary>
        public FileSpaceEventProcessingCanceledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
