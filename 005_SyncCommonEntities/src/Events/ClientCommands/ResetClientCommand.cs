namespace Sync.Common.Entities.Events.ClientCommands
{
    /// <summary>
    /// Command asking a client to reset itself.
    /// </summary>
    public class ResetClientCommand : ClientCommand
    {
        public override CommandType CommandType
        {
            get { return CommandType.Reset; }
        }
    }
}
