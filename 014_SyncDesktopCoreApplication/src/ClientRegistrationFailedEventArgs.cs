/*
 * Event arguments with no properties; the event itself signals the failure.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public class ClientRegistrationFailedEventArgs : EventArgs
    {
        public ClientRegistrationFailedEventArgs()
        {
            
        }
    }
}
