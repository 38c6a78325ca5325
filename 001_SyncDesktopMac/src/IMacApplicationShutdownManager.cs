/*
 * Adds to the shared shutdown contract an event signalling a requested application close.
 */
namespace Sync.Desktop.Mac
{
    using System;
    using global::Sync.Desktop.Core.Application;

    public interface IMacApplicationShutdownManager : IApplicationShutdownManager
    {
        event EventHandler ApplicationCloseRequested;
    }
}
