/*
 * Adds no state to SyncException; its constructors pass the message and inner exception straight
 * to the base.
 */
using System;
using Sync.Desktop.Core.Common;

namespace Sync.Desktop.Core.Engine
{
    [Serializable]
    public class SyncEngineException : SyncException
    {
        public SyncEngineException() { }
        public SyncEngineException(string message) : base(message) { }
        public SyncEngineException(string message, Exception exception) : base(message, exception) { }
        /// <summary>
        /// Used when a serialized instance is rebuilt, matching the [Serializable] attribute.
        /// </summary>
        protected SyncEngineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    }
}
