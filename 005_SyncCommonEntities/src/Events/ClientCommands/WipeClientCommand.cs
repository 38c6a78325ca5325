namespace Sync.Common.Entities.Events.ClientCommands
{
    /// <summary>
    /// Command asking a client to wipe its data.
    /// </summary>
    public class WipeClientCommand : ClientCommand
    {
        public override CommandType CommandType
        {
            get { return CommandType.Wipe; }
        }
    }
}
