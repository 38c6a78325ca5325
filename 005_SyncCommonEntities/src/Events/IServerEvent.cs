namespace Sync.Common.Entities.Events
{
    /// <summary>
    /// An event the server reports to a client: a file space event or a client command.
    /// </summary>
    public interface IServerEvent
    {
    }
}
