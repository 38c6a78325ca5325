/*
 * Defines the exception types for failed storage-service calls. The base class keeps the HTTP
 * status and an error-code string, builds its message from them, and creates an ExceptionDetail on
 * first access. The generic subclass takes an enum error code, stores its name as that string,
 * derives HResult from its numeric value, and parses the string back to the enum on demand.
 */
using System;
using System.Net;
using System.ServiceModel;

namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    public class ServiceException : Exception
    {
        /// <summary>
        /// Created lazily by Detail, or replaced by a subclass through the protected setter.
        /// </summary>
        private ExceptionDetail detail;

        public ServiceException(HttpStatusCode httpStatusCode) : this(httpStatusCode, null)
        {
        }

        public ServiceException(HttpStatusCode httpStatusCode, string errorCodeString)
            : this(httpStatusCode, errorCodeString, null)
        {
        }

        public ServiceException(HttpStatusCode httpStatusCode, string errorCodeString, string additionalMessage)
            : this(httpStatusCode, errorCodeString, additionalMessage, null)
        {
        }

        /// <summary>
        /// All shorter constructors end here, with null for each missing argument; the message is
        /// formatted before the properties are set.
        /// </summary>
        public ServiceException(HttpStatusCode httpStatusCode, string errorCodeString, string additionalMessage, Exception innerException)
            : base(GetMessage(httpStatusCode, errorCodeString, additionalMessage), innerException)
        {
            HttpStatusCode = httpStatusCode;
            ErrorCodeString = errorCodeString;
        }

        public ExceptionDetail Detail
        {
            get { return detail ?? (detail = new ExceptionDetail(this)); }
            protected set { detail = value; }
        }

        public string ErrorCodeString { get; protected set; }

        public HttpStatusCode HttpStatusCode { get; protected set; }

        public override string ToString()
        {
            // Shows the message and the runtime type name, for example '403 Forbidden
            // (AccessDeniedException)', without a stack trace.
            return string.Format("{0} ({1})", Message, GetType().Name);
        }

        private static string GetMessage(HttpStatusCode httpStatusCode, string errorCodeString, string additionalMessage)
        {
            // A status of 403 with code 'Forbidden' and no extra message gives '403 Forbidden'; an
            // extra message is appended after one more space.
            return string.Format("{0} {1}{2}", (int)httpStatusCode, errorCodeString, additionalMessage != null ? " " + additionalMessage : null);
        }
    }

    public abstract class ServiceException<TEnum> : ServiceException where TEnum : struct
    {
        protected ServiceException(HttpStatusCode httpStatusCode) : base(httpStatusCode)
        {
        }

        protected ServiceException(HttpStatusCode httpStatusCode, TEnum errorCode) : this(httpStatusCode, errorCode, null)
        {
        }

        protected ServiceException(HttpStatusCode httpStatusCode, TEnum errorCode, string additionalMessage) :
            this(httpStatusCode, errorCode, additionalMessage, null)
        {
        }

        protected ServiceException(HttpStatusCode httpStatusCode, TEnum errorCode, string additionalMessage, Exception innerException)
            : this(httpStatusCode, errorCode.ToString(), Convert.ToInt32(errorCode), additionalMessage, innerException)
        {
        }

        protected ServiceException(HttpStatusCode httpStatusCode, string errorCodeString, int errorHashCode, string additionalMessage, Exception innerException)
            : base(httpStatusCode, errorCodeString, additionalMessage, innerException)
        {
            // unchecked lets the constant, which is above int.MaxValue, wrap to a negative int;
            // the enum's numeric value is then added, so each enum value yields a different
            // HResult.
            HResult = unchecked((int)0xA0000000) + errorHashCode;
        }

        public TEnum? ErrorCode
        {
            get
            {
                TEnum code;
                // Names match case-insensitively; an empty string, or text that Enum.TryParse
                // cannot map, yields null.
                if ((string.IsNullOrEmpty(ErrorCodeString) || !Enum.TryParse(ErrorCodeString, true, out code)))
                {
                    return null;
                }
                return code;
            }
            // A null value stores an empty string, which the getter then reads back as null.
            protected set { ErrorCodeString = value.ToString(); }
        }
    }
}
