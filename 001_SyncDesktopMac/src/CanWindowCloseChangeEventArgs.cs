/*
 * Event data carrying a CanClose value that is fixed when the object is constructed.
 */
namespace Sync.Desktop.Mac
{
    using System;

    public class CanWindowCloseChangeEventArgs : EventArgs
    {
        public CanWindowCloseChangeEventArgs(bool canClose)
        {
            this.CanClose = canClose;
        }

        public bool CanClose { get; private set; }
    }
}
