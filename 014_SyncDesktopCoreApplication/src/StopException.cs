/*
 * Exception type that carries only a message, which it passes to the SyncException base.
 */
using Sync.Desktop.Core.Common;

namespace Sync.Desktop.Core.Application
{
    public class StopException : SyncException
    {
        public StopException(string message)
            : base(message)
        {
        }
    }
}
