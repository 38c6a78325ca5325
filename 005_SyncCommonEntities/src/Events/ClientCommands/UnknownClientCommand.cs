namespace Sync.Common.Entities.Events.ClientCommands
{
    /// <summary>
    /// A command this client does not know.
    /// </summary>
    public class UnknownClientCommand : ClientCommand
    {
        public override CommandType CommandType
        {
            get { return CommandType.Unknown; }
        }
    }
}
