/*
 * Unlinks while keeping local data, and raises an event that requests an application stop.
 */
using System;

namespace Sync.Desktop.Core.Application
{
    public interface IUnlinker
    {
        event EventHandler ApplicationStopRequested;

        void UnlinkAndKeepLocalData();
    }
}
