/*
 * Lists the application's coarse lifecycle states; values follow declaration order, with Created
 * as zero.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum ApplicationState
    {
        Created,
        Starting,
        Running,
        Stopping,
        Initializing,
        WaitingForLogin,
        Registering,
        Syncing,
        Setup,
        Active,
        WaitingForCredentials
    }
}
