using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;

namespace Sync.Common.Utils.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Tells whether the exception comes from a cancellation: an OperationCanceledException, possibly
        /// wrapped as inner exception or in an AggregateException whose inner exceptions all come from one.
        /// </summary>
        public static bool IsCausedByCancellation(this Exception exception)
        {
            if (exception is OperationCanceledException)
                return true;

            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
                return aggregateException.InnerExceptions.Any() && aggregateException.InnerExceptions.All(IsCausedByCancellation);

            return exception.InnerException != null && exception.InnerException.IsCausedByCancellation();
        }

        public static int GetErrorCode(this Exception exception)
        {
            return exception.HResult;
        }
        /// <summary>
        /// Tells the kind of the failure from the exception or, when it is a wrapper, from its inner exception.
        /// </summary>
        public static ExceptionCategory GetCategory(this Exception exception)
        {
            if (exception is UnauthorizedAccessException || exception is SecurityException || exception is System.Security.Authentication.AuthenticationException)
                return ExceptionCategory.Security;

            if (exception is WebException || exception is SocketException || exception is HttpRequestException || exception is TimeoutException)
                return ExceptionCategory.Network;

            // ERROR_FILE_EXISTS and ERROR_ALREADY_EXISTS
            if (exception is IOException && (exception.HResult == unchecked((int)0x80070050) || exception.HResult == unchecked((int)0x800700B7)))
                return ExceptionCategory.LocalPathConflicts;

            if (exception is IOException)
                return ExceptionCategory.External;

            var aggregateException = exception as AggregateException;
            if (aggregateException != null && aggregateException.InnerExceptions.Count == 1)
                return aggregateException.InnerExceptions[0].GetCategory();

            return exception.InnerException != null ? exception.InnerException.GetCategory() : ExceptionCategory.Unknown;
        }
    }
}
