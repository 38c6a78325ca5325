/*
 * Abstract base for exceptions that build their message with String.Format from a format string
 * and arguments, with or without an inner cause.
 */
namespace Sync.Common.Utils
{
    using System;
    
	public abstract class ExceptionBase : Exception
    {
        protected ExceptionBase()
	    {
	    }


        protected ExceptionBase(Exception innerException)
            : base(String.Empty, innerException)
        {
        }


        /// <summary>
        /// Formatting runs before the base constructor, so a null format or a placeholder such as
        /// {1} with only one argument throws instead of creating this exception; ("Item {0}
        /// failed", 7) gives "Item 7 failed".
        /// </summary>
        protected ExceptionBase(string messageFormat, params object[] messageArgs)
            : base(String.Format(messageFormat, messageArgs))
        {
        }


        protected ExceptionBase(Exception innerException, string messageFormat, params object[] messageArgs) :
            base(String.Format(messageFormat, messageArgs), innerException)
        {
        }
    }
}
