/*
 * A policy scope holding one numeric group ID, set only in the constructor.
 */
namespace Sync.Common.Entities.Policies.Scopes
{
    public class GroupPolicyScope : PolicyScope
    {
        public GroupPolicyScope(long groupID)
        {
            this.GroupID = groupID;
        }

        public long GroupID { get; private set; }
    }
}
