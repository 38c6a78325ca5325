namespace Sync.Common.Entities.Events.ClientCommands
{
    /// <summary>
    /// Command asking a client to apply the admin policy again.
    /// </summary>
    public class ReapplyAdminPolicyCommand : RevisionedClientCommand
    {
        public ReapplyAdminPolicyCommand(long revision)
            : base(revision)
        {
        }

        public override CommandType CommandType
        {
            get { return CommandType.ReapplyAdminPolicy; }
        }
    }
}
