using System;
using System.Runtime.Serialization;

namespace Sync.Desktop.Core.Common
{
    /// <summary>
    /// The base of the exceptions that the sync client raises for its own failures.
    /// </summary>
    [Serializable]
    public class SyncException : Exception
    {
        public SyncException()
        {
        }

        public SyncException(string message)
            : base(message)
        {
        }

        public SyncException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SyncException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
