/*
 * Aggregate exception for retries that ran out, holding every collected failure as an inner
 * exception; it uses the shared default message unless the caller passes one.
 */
namespace Sync.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    public class RetryAmountExceededException : AggregateException
    {
        private static readonly string RetryAmountExceededMessage = "Retry amount exceeded";
        
        /// <summary>
        /// Uses AggregateException's own parameterless constructor, so the message is not the retry
        /// text and the inner list is empty.
        /// </summary>
        public RetryAmountExceededException()
        {
        }

        public RetryAmountExceededException(IEnumerable<Exception> innerExceptions)
            : base(RetryAmountExceededMessage, innerExceptions)
        {
        }

        public RetryAmountExceededException(string message, IEnumerable<Exception> innerExceptions)
            : base(message, innerExceptions)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; [Serializable] alone does not supply this
        /// constructor for deserialization.
        /// </summary>
        protected RetryAmountExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
