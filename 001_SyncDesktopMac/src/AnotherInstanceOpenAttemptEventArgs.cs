/*
 * Event data carrying a settable ShouldHandleReopen flag that handlers can write back.
 */
namespace Sync.Desktop.Mac
{
    using System;

    public class AnotherInstanceOpenAttemptEventArgs : EventArgs
    {
        public AnotherInstanceOpenAttemptEventArgs()
        {
        }

        public bool ShouldHandleReopen { get; set; }
    }
}
