/*
 * Declares a serializable exception whose constructors only pass their arguments to Exception. It
 * adds no fields or behaviour of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Sync.Desktop.Core.Items
{
    [Serializable]
    public class ItemManagerLoadSequenceFailedException : Exception
    {
        public ItemManagerLoadSequenceFailedException()
        {
        }

        public ItemManagerLoadSequenceFailedException(string message) : base(message)
        {
        }

        public ItemManagerLoadSequenceFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This is the deserialization constructor. The base class rebuilds the message and the
        /// inner exception from the serialized data.
        /// </summary>
        protected ItemManagerLoadSequenceFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
