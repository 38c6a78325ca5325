/*
 * The outcome of a restart request: Success (0, the default value) or Cancelled (1).
 */
namespace Sync.Desktop.Core.Application
{
    public enum ApplicationRestartResult
    {
        Success,
        Cancelled,
    }
}
