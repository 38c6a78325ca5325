/*
 * Exposes a single event through which storage components report processed storage events.
 */
using System;

namespace Sync.Desktop.Core.Storage
{
    public interface IInternalStorageEventSource
    {
        event EventHandler<InternalStorageEventArgs> InternalStorageEvent;    
    }
}
