/*
 * Two data-less events, one for a network connection being established and one for it being lost.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface INetworkConnectionStateNotifier
    {
        event EventHandler NetworkConnectionEstablished;

        event EventHandler NetworkConnectionLost;
    }
}
