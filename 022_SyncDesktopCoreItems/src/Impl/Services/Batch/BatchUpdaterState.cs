/*
 * Batch updater lifecycle states, from created through in-process to completed or failed.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
    internal enum BatchUpdaterState
    {
        Created,
        InProcess,
        Completed,
        Failed,
    }
}
