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
        WaitingForCredentials,

        // The login service's name for the state that waits for credentials
        Ready = Registering
    }
}
