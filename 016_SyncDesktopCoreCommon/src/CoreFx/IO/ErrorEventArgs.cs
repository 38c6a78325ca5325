/*
 * Event data holding an exception, plus the matching handler delegate; GetException returns the
 * exception given to the constructor, which may be null.
 */
using System;

namespace Sync.Desktop.Core.CoreFx.IO
{
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

    public class ErrorEventArgs : EventArgs
    {
        private readonly Exception exception;

        public ErrorEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        public virtual Exception GetException()
        {
            return exception;
        }
    }
}
