using System;

namespace Sync.Desktop.Core.Items
{
    /// <summary>Thrown when a change comes with a revision older than the one the items already have.</summary>
    public class RevisionException : Exception
    {
        public RevisionException(string message) : base(message)
        {
        }
    }
}
