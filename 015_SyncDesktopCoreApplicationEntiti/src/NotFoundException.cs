/*
 * Exception type carrying a message and an optional inner exception, derived from
 * ApplicationException; when no message is given, the text is "Not found".
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class NotFoundException : ApplicationException
    {
        public NotFoundException()
            : this("Not found")
        {
        }

        public NotFoundException(string message)
            : base(message)
        {
        }

        public NotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
