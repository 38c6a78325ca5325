/*
 * A shutdown and restart contract. Restart takes an optional mode that defaults to null rather
 * than Normal, and it reports Success or Cancelled.
 */
namespace Sync.Desktop.Core.Application
{
    public interface IApplicationShutdownManager
    {
        bool IsShutdownRequested { get; }

        bool Shutdown();

        ApplicationRestartResult Restart(ApplicationRestartMode? applicationRestartMode = null);
    }
}
