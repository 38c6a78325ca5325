/*
 * Parameterless exception derived from ApplicationException, carrying no message or extra data.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class OperationFailedException : ApplicationException
    {
        public OperationFailedException()
        {
        }
    }
}
