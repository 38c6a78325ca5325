/*
 * Signals that a mapping could not be removed; the reason is kept in Reason, not passed on as
 * Message.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class CouldNotRemoveMappingException : Exception
    {
        public CouldNotRemoveMappingException(string reason)
        {
            Reason = reason;
        }

        public string Reason
        {
            get;
            private set;
        }
    }
}
